/*
 * Scales an orthographic camera so that a design framed at targetOrthoSize for the target aspect
 * keeps its full width on narrower screens, while wider screens keep the design height and show
 * extra width.
 */
using UnityEngine;

namespace Games
{
    [RequireComponent(typeof(Camera))]
    [ExecuteAlways]
    public class CameraResizer : MonoBehaviour
    {
        [Header("Design Settings")]
        [SerializeField] private Vector2 targetResolution = new Vector2(3840, 2160);
        [SerializeField] private float targetOrthoSize = 5.4f;

        private Camera componentCamera;

        private void Awake()
        {
            componentCamera = GetComponent<Camera>();
            AdjustCameraSize();
        }

        private void Update()
        {
            // In release play mode the size is set only in Awake; in the editor or in debug builds
            // it follows window changes every frame.
            if (!Application.isPlaying || Debug.isDebugBuild)
            {
                AdjustCameraSize();
            }
        }

        private void OnValidate()
        {
            AdjustCameraSize();
        }

        public void AdjustCameraSize()
        {
            if (componentCamera == null)
            {
                componentCamera = GetComponent<Camera>();
            }

            if (componentCamera == null) return;

            float targetAspect = targetResolution.x / targetResolution.y;

            // If Screen.height is 0 the float division gives Infinity or NaN, neither of which is
            // below targetAspect, so the design size is used.
            float currentAspect = (float)Screen.width / Screen.height;

            if (currentAspect < targetAspect)
            {
                // Example: the target 3840/2160 is about 1.78 and a 4:3 screen is 1.33, so the
                // factor is 1.33 and the size is 5.4 × 1.33 = 7.2.
                float sizeFactor = targetAspect / currentAspect;
                componentCamera.orthographicSize = targetOrthoSize * sizeFactor;
            }
            else
            {
                componentCamera.orthographicSize = targetOrthoSize;
            }
        }
    }
}
