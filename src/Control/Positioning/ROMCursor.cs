/*
 * Moves a UI cursor every frame to show the live input from the shared movement object. In
 * normalized mode, the device's maximum distance is converted into a cursor reach between
 * MinPosition and six times MinPosition and then multiplied by the normalized position. Otherwise
 * the centered position is scaled by a per-mode multiplier and clamped to plus or minus
 * MaxPosition on each axis.
 */
using UnityEngine;

namespace Control.Positioning
{
    public class ROMCursor : MonoBehaviour
    {
        /// <summary>
        /// These scale the centered position into cursor units: force modes use forceMultiplier and
        /// tilt uses tiltMultiplier.
        /// </summary>
        [SerializeField] private float forceMultiplier = 2000;
        [SerializeField] private float tiltMultiplier = 33.0f;

        private RectTransform _rectTransform;
        /// <summary>
        /// Chooses between the two placement methods in Update; false uses the centered position.
        /// </summary>
        private bool _useNormalized;

        private void Awake()
        {
            _rectTransform = (RectTransform)transform;
        }

        private void Update()
        {
            if (_useNormalized)
            {
                _rectTransform.localPosition = GetNormalizedPosition();
            }
            else
            {
                _rectTransform.localPosition = GetCenteredPosition();
            }

        }

        private Vector3 GetNormalizedPosition()
        {
            Vector2 romSpaceMaxPosition = new Vector2();

            Movement movement = LocationPointer.movement;

            if (movement.deviceMode == DeviceMode.Tilt)
            {
                Vector2 tiltMaxDistance = movement.tiltMaxPositionDistance;

                // The per-axis tilt maximum, the tilt value bounds and the target span MinPosition
                // to 6 × MinPosition go to EllevikMathf.TranslateRange; the force branch below
                // does the same with the force bounds.
                romSpaceMaxPosition.x = EllevikMathf.TranslateRange(tiltMaxDistance.x,
                                                             movement.MinTiltValue,
                                                             movement.MaxTiltValue,
                                                             movement.MinPosition,
                                                             movement.MinPosition * 6);

                romSpaceMaxPosition.y = EllevikMathf.TranslateRange(tiltMaxDistance.y,
                                                                 movement.MinTiltValue,
                                                                 movement.MaxTiltValue,
                                                                 movement.MinPosition,
                                                                 movement.MinPosition * 6);



            }
            else
            {
                Vector2 forceMaxDistance = movement.forceMaxPositionDistance;

                romSpaceMaxPosition.x = EllevikMathf.TranslateRange(forceMaxDistance.x,
                                                            movement.MinForceValue,
                                                            movement.MaxForceValue,
                                                            movement.MinPosition,
                                                            movement.MinPosition * 6);

                romSpaceMaxPosition.y = EllevikMathf.TranslateRange(forceMaxDistance.y,
                                                                 movement.MinForceValue,
                                                                 movement.MaxForceValue,
                                                                 movement.MinPosition,
                                                                 movement.MinPosition * 6);
            }


            // The normalized position is multiplied by the reach on each axis, so 0.5 on an axis
            // with reach 300 places the cursor at 150.
            float x = movement.normalizedPosition.x * romSpaceMaxPosition.x;
            float y = movement.normalizedPosition.y * romSpaceMaxPosition.y;

            // The z value comes from the world position, while x and y are local.
            return new Vector3(x, y, transform.position.z);
        }

        private Vector3 GetCenteredPosition()
        {
            Movement movement = LocationPointer.movement;

            float x, y = 0;


            if (movement.deviceMode == DeviceMode.Tilt)
            {
                x = movement.centeredPosition.x * tiltMultiplier;
                y = movement.centeredPosition.y * tiltMultiplier;
            }
            else
            {
                x = movement.centeredPosition.x * forceMultiplier;
                y = movement.centeredPosition.y * forceMultiplier;
            }

            // Clamped per axis: with forceMultiplier 2000, a centered x of 0.2 gives 400, which is
            // cut to MaxPosition if that is smaller; negative values are cut to -MaxPosition.
            if (x > movement.MaxPosition)
            {
                x = movement.MaxPosition;
            }
            else if (x < -movement.MaxPosition)
            {
                x = -movement.MaxPosition;
            }

            if (y > movement.MaxPosition)
            {
                y = movement.MaxPosition;
            }
            else if (y < -movement.MaxPosition)
            {
                y = -movement.MaxPosition;
            }

            return new Vector3(x, y, transform.position.z);
        }
    }
}
