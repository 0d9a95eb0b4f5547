/*
 * Scrolls the shared material's main texture sideways at 0.05 per second, signed by
 * ThShark_Main.swimDirection, and restores the starting offset when disabled.
 */
using UnityEngine;

public class ThShark_BackgroundOffset : MonoBehaviour
{
    private Vector2 savedOffset;
    private ThShark_Main mainScript;
    private float scrollSpeed = 0.05f;

    public GameObject gameScript;


    void Start()
    {
        mainScript = gameScript.GetComponent<ThShark_Main>();
        savedOffset = GetComponent<Renderer>().sharedMaterial.GetTextureOffset("_MainTex");
    }

    void Update()
    {
        // Repeat wraps into [0, 1): 30 s at direction -1 gives -1.5, stored as 0.5.
        float x = Mathf.Repeat(Time.time * scrollSpeed * mainScript.swimDirection, 1);
        Vector2 offset = new Vector2(x, savedOffset.y);
        GetComponent<Renderer>().sharedMaterial.SetTextureOffset("_MainTex", offset);
    }

    void OnDisable()
    {
        //Reset to saved offset provided by value of script on start
        GetComponent<Renderer>().sharedMaterial.SetTextureOffset("_MainTex", savedOffset);
    }
}
