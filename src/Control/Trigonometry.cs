/*
 * Angle helpers in degrees and radians. The Fix methods use the C# remainder, which keeps the sign
 * of the input, so they return values strictly between minus and plus one full turn. The signed
 * and unsigned methods then shift these into -180..180 and 0..360, or their radian equivalents.
 */
using UnityEngine;

namespace Control
{
    public static class Trigonometry
    {
        private const float FullCircleRad = Mathf.PI * 2;

        public static float GetSignedValueDeg(float unsignedAngle)
        {
            float angle = FixAngleDeg(unsignedAngle);

            if (angle >= -180 && angle <= 180)
                return angle;

            // Values above 180 wrap down: 630 fixes to 270 and returns -90. Values below -180 wrap
            // up, so -270 returns 90.
            if (angle >= 180)
                return angle - 360;

            return 360 + angle;
        }

        public static float GetSignedValueRad(float unsignedAngle)
        {
            float angle = FixAngleRad(unsignedAngle);

            if (angle >= -Mathf.PI && angle <= Mathf.PI)
                return angle;

            if (angle >= Mathf.PI)
                return angle - FullCircleRad;

            return FullCircleRad + angle;
        }

        public static float GetUnsignedValueDeg(float signedAngle)
        {
            float angle = FixAngleDeg(signedAngle);

            if (angle >= 0 && angle <= 360)
                return angle;

            // Only negative values reach here, so -90 becomes 270.
            return 360 + angle;
        }

        public static float GetUnsignedValueRad(float signedAngle)
        {
            float angle = FixAngleRad(signedAngle);

            if (angle >= 0 && angle <= FullCircleRad)
                return angle;

            return FullCircleRad + angle;
        }

        public static float FixAngleDeg(float angle)
        {
            return angle % 360;
        }

        public static float FixAngleRad(float angle)
        {
            return angle % FullCircleRad;
        }

        /// <summary>
        /// Returns the counterclockwise sweep from start to end in 0..2π, with clockwise as its
        /// complement. From 0 to π/2 gives π/2, or 3π/2 clockwise; equal angles give 0, or 2π
        /// clockwise.
        /// </summary>
        public static float GetAngleRad(float startAngle, float endAngle, bool clockwise)
        {
            float angle = GetUnsignedValueRad(endAngle - startAngle);

            if (clockwise)
                return FullCircleRad - angle;

            return angle;
        }

        /// <summary>
        /// Returns the angle of the vector from the positive x axis, measured counterclockwise in
        /// 0..2π, built from the arcsine and corrected per quadrant. For the zero vector the
        /// division is 0/0 and the result is NaN.
        /// </summary>
        public static float GetCorrectAngle(Vector2 anchoredMousePosition)
        {
            float angle = Mathf.Asin(anchoredMousePosition.y / anchoredMousePosition.magnitude);

            if (anchoredMousePosition.x >= 0 && anchoredMousePosition.y >= 0)
                return angle;

            if (anchoredMousePosition.x <= 0 && anchoredMousePosition.y >= 0)
                return Mathf.PI - angle;

            if (anchoredMousePosition.x <= 0 && anchoredMousePosition.y <= 0)
                return Mathf.PI - angle;

            return FullCircleRad + angle;
        }

        public static float GetCorrectAngleDeg(Vector2 anchoredMousePosition)
        {
            return GetUnsignedValueDeg(GetCorrectAngle(anchoredMousePosition) * Mathf.Rad2Deg);
        }

        public static float DegreesToRadians(float angleInDegrees)
        {
            return angleInDegrees * Mathf.Deg2Rad;
        }

        public static float RadiansToDegrees(float angleInRadians)
        {
            return angleInRadians * Mathf.Rad2Deg;
        }
    }
}
