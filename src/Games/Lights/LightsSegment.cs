/*
 * One lit spot the drone must hover over to reveal a slice of the image. InitializeObject sets the
 * sprite, the trigger radius and the difficulty-based light. It must run before the trigger can
 * fire, because it supplies the drone and game references. ActivateSegment turns the light and
 * trigger on. While the drone overlaps the trigger and moves less than 0.05 per frame, the segment
 * reveals its slice, plays its sound, adds 10 points and asks the slicer for the next slice.
 */
using UnityEngine;

namespace Games.Lights
{
    public class LightsSegment : MonoBehaviour
    {
        [SerializeField]
        GameObject imageSlice;
        [SerializeField]
        SpriteRenderer spriteRenderer;

        [SerializeField]
        GameObject lightHolder;
        [SerializeField]
        GameObject lens;
        [SerializeField]
        AudioSource audioSource;

        [SerializeField]
        CircleCollider2D testCollider;
        [SerializeField]
        Light pointLight;

        LightsImageSlicer imageSlicerScript;
        float limitPosition;
        LightsPlayer playerScript;
        LightsMain lightsMain;

        private void Awake()
        {
            audioSource.volume *= 1f;
        }

        /// <summary>
        /// radius sets the trigger size, which is how close the drone must be to count.
        /// </summary>
        public void InitializeObject(Sprite sprite, Color color, LightsImageSlicer imageSlicerScript, float limitPosition, float radius, LightsPlayer playerScript, LightsMain lightsMain)
        {
            this.lightsMain = lightsMain;
            testCollider.radius = radius;

            spriteRenderer.sprite = sprite;
            spriteRenderer.color = color;

            this.imageSlicerScript = imageSlicerScript;
            this.limitPosition = limitPosition;
            this.playerScript = playerScript;


			// Easy and Medium share one setup. Hard gets a smaller lens and a shorter, brighter
			// light. Any other value is logged and leaves the light as in the prefab.
			switch (lightsMain.difficulty)
			{
				case Difficulty.Easy:
				case Difficulty.Medium:
					pointLight.range = 1.6f;
					pointLight.intensity = 12f;
					lens.transform.localScale = new Vector3(2f, 2f, 1f);
					break;
				case Difficulty.Hard:
					pointLight.range = 1.3f;
					pointLight.intensity = 23f;
					lens.transform.localScale = new Vector3(1.24f, 1.24f, 1f);
					break;
				default:
					Debug.LogError(lightsMain.difficulty.ToString() + " isn't a valid difficulty.");
					break;
			}
		}

        public void ActivateSegment()
        {
            lightHolder.SetActive(true);
            testCollider.enabled = true;
        }

        private void CollisionScript(Collider2D collision)
        {
            // The threshold uses droneVelocity's per-frame units, so a drone that crosses the
            // trigger without slowing down never scores.
            if (playerScript.droneVelocity.magnitude < 0.05f)
            {
                lightHolder.SetActive(false);
                audioSource.Play();
                imageSlice.SetActive(true);
                // Disabling the trigger stops further OnTriggerStay2D calls, so the segment scores
                // once until ActivateSegment enables it again.
                testCollider.enabled = false;

                lightsMain.AddScore(10);
                StartCoroutine(imageSlicerScript.ShowNextSlice());
            }
        }

        /// <summary>
        /// Called on every physics step while something overlaps the trigger, so scoring happens on
        /// the first step the drone is slow enough.
        /// </summary>
        private void OnTriggerStay2D(Collider2D collision)
        {
            CollisionScript(collision);
        }

        /// <summary>
        /// Hides the revealed slice and deactivates the whole segment object.
        /// </summary>
        public void HideSegment()
        {
            imageSlice.SetActive(false);
            gameObject.SetActive(false);

        }
    }
}
