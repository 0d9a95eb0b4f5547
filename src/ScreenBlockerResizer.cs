// ScreenBlockerResizer.cs
using UnityEngine;

/// <summary>
/// Sizes the blocker in the editor too, so the layout shows the real coverage without entering Play
/// mode.
/// </summary>
[ExecuteAlways] // Allows script to run in Edit Mode
[RequireComponent(typeof(RectTransform))]
public class ScreenBlockerResizer : MonoBehaviour
{
    void Start()
    {
        AdjustSize();
    }

    // Keeps adjusting in Edit Mode and in debug builds
    void Update()
    {
        // Release builds size the blocker only once, in Start. The editor and debug builds follow
        // canvas size changes every frame.
        if (!Application.isPlaying || Debug.isDebugBuild) AdjustSize();
    }

    void AdjustSize()
    {
        Canvas parentCanvas = GetComponentInParent<Canvas>();
        if (parentCanvas == null) return;


        RectTransform rt = GetComponent<RectTransform>();
        // Make it cover the whole canvas
        rt.anchorMin = new Vector2(0.5f, 0.5f);
        rt.anchorMax = new Vector2(0.5f, 0.5f);
        rt.anchoredPosition = Vector2.zero;
        // With centred anchors, sizeDelta is the full size; a 1920x1080 root canvas gives a
        // 1920x1080 blocker. Using the root canvas covers the screen even inside nested canvases.
        rt.sizeDelta = parentCanvas.rootCanvas.GetComponent<RectTransform>().rect.size;

 
    }
}
