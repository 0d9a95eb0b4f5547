using System;
using UnityEngine;

namespace Control
{
    

    /// <summary>
    /// Turns the board readings held by the QTCommunication on the same GameObject into positions.
    /// Each frame it derives a raw position from plate forces or tilt, centres it with the offset
    /// for the current mode, and maps it to -1..1 per axis.
    /// </summary>
    public class Movement : MonoBehaviour
    {

        /// <summary>
        /// Gets or sets the boardControl mode.
        /// </summary>
        /// <value>
        /// DeviceMode { Force, Tandem, Tilt }
        /// </value>
        [HideInInspector]
        public DeviceMode deviceMode
        {
            // The mode is stored on QTCommunication, which also sends it to the board service. A
            // QTCommunication must sit on the same GameObject or every access here throws.
            get => GetComponent<QTCommunication>().deviceMode;
            set => GetComponent<QTCommunication>().deviceMode = value;
        }

        /// <summary>
        /// Gets the angleX value.
        /// </summary>
        /// <value>
        /// float from 0 to 1
        /// </value>
        [HideInInspector]
        public float angleX => GetComponent<QTCommunication>().angleX;

        /// <summary>
        /// Gets the angleY value.
        /// </summary>
        /// <value>
        /// float from 0 to 1
        /// </value>
        [HideInInspector]
        public float angleY => GetComponent<QTCommunication>().angleY;

        /// <summary>
        /// Gets the raw force matrix (Unpressurized yet {eg. sensor values dissorted by board displacement}).
        /// </summary>
        /// <value>
        /// A float matrix of 4 values [0,0] [1,0] [0,1] [1,1]
        /// </value>
        [HideInInspector]
        public float[,] rawForce => GetComponent<QTCommunication>().rawForce;

        // Offsets
        /// <summary>
        /// Gets or sets the initialization offset.
        /// </summary>
        /// <value>
        /// FloatMatrix{ { 0, 0 }, { 0, 0 } }.
        /// </value>
        [HideInInspector]
        public float[,] offset { get; set; } = new float[2, 2];

        /// <summary>
        /// Gets or sets the pressure force.
        /// </summary>
        /// <value>
        /// FloatMatrix{ { -1, -1 }, { -1, -1 } }.
        /// </value>
        [HideInInspector]
        public float[,] force { get; set; } = new float[,] { { -1, -1 }, { -1, -1 } };

        /// <summary>
        /// Gets or sets the sum of all plate's force.
        /// </summary>
        /// <value>
        /// float value in kilograms(kg)
        /// </value>
        [HideInInspector]
        public float sumForce { get; set; } = -1;

        /// <summary>
        /// Gets or sets the raw body center of pressure force data.
        /// </summary>
        /// <value>
        /// Vector2
        /// </value>
        [HideInInspector]
        public Vector2 rawCOPForce { get; set; } = new Vector2(0, 0); // Force raw values

        /// <summary>
        /// Gets or sets the raw tandem stance force data.
        /// </summary>
        /// <value>
        /// Vector2
        /// </value>
        [HideInInspector]
        public Vector2 rawTandemForce { get; set; } = new Vector2(0, 0); // Force raw values

        /// <summary>
        /// Gets or sets the raw tilt rotation data.
        /// </summary>
        /// <value>
        /// Vector2
        /// </value>
        [HideInInspector]
        public Vector2 rawRotation { get; set; } = new Vector2(0, 0); // Tilt raw values

        /// <summary>
        /// Gets or sets the center of pressure position offset.
        /// </summary>
        /// <value>
        /// Vector2
        /// </value>
        [HideInInspector]
        public Vector2 forcePositionOffset { get; set; } = new Vector2(SizeY / 2, SizeX / 2);

        /// <summary>
        /// Gets or sets the tilt position offset.
        /// </summary>
        /// <value>
        /// Vector2
        /// </value>
        [HideInInspector]
        public Vector2 tiltPositionOffset { get; set; } = new Vector2( -0.52f, 0.77f);

        //Information obtained during execution
        /// <summary>
        /// The raw position
        /// </summary>
        [NonSerialized]
        public Vector2 rawPosition = Vector2.zero;

        /// <summary>
        /// The centered position
        /// </summary>
        [NonSerialized]
        public Vector2 centeredPosition = Vector2.zero;

        /// <summary>
        /// The normalized position
        /// </summary>
        [NonSerialized]
        public Vector2 normalizedPosition = Vector2.zero;

        /// <summary>
        /// The filtered position
        /// </summary>
        [NonSerialized]
        public Vector2 filteredPosition = Vector2.zero;

        //Board check of the plugen correct connection
        /// <summary>
        /// Value of minimum sumForce that indicates that the plugen cables are correctly connected
        /// </summary>
        [NonSerialized]
        public readonly float MinPosition = 49.75f;

        /// <summary>
        /// The maximum position
        /// </summary>
        [NonSerialized]
        public readonly float MaxPosition = 300f;

        //Force range calibrated

        /// <summary>
        /// The minimum force value
        /// </summary>
        [NonSerialized]
        public readonly float MinForceValue = 0.025f;

        /// <summary>
        /// The maximum force value
        /// </summary>
        [NonSerialized]
        public readonly float MaxForceValue = 0.15f;

        /// <summary>
        /// The minimum tilt value
        /// </summary>
        [NonSerialized]
        public readonly float MinTiltValue = 1.5f;

        /// <summary>
        /// The maximum tilt value
        /// </summary>
        [NonSerialized]
        public readonly float MaxTiltValue = 9f;

        [NonSerialized]
        public bool boardInitialized = false;

        /// <summary>
        /// Half of the range per axis. A centred value of ±this maps to ±1.
        /// UpdateMaxPositionDistance replaces it with a value between MinForceValue and
        /// MaxForceValue.
        /// </summary>
        [NonSerialized]
        public Vector2 forceMaxPositionDistance = new Vector2(0.065f, 0.065f);  //Half the width and length of the COP ROM (ideal total would be 0.15f with ramps)

        [NonSerialized]
        public Vector2 tiltMaxPositionDistance = new Vector2(2.857f, 2.857f);  //Half the width and length of the Tilt ROM (ideal total would be 9 with ramps)

        //Last RoM values
        private int[] LastCOPROMValues = new int[] { 1, 1 };
        private int[] LastTiltROMValues = new int[] { 1, 1 };

        // Plate Moment Arm constant values
        private const float SizeX = 0.404f; //size in X Axis (meters)
        private const float SizeY = 0.404f; //size in Y Axis (meters)

        /// <summary>
        /// Integer ROM settings run from 0 to this value. UpdateMaxPositionDistance clamps to it.
        /// </summary>
        private const int MaxROMSetterValue = 5;

        private void Awake()
        {
            // The first instance registers itself globally. Any later one destroys its whole
            // GameObject, including components beside it.
            if (LocationPointer.movement == null)
            {
                LocationPointer.movement = this;
            }
            else
            {
                Destroy(this.gameObject);
            }
        }

        // Update is called once per frame
        void Update()
        {
            SetValues();
        }
        private void SetValues()
        {
            // GetRawValues must run first, because GetRawPosition only returns the vectors it has
            // just refreshed.
            GetRawValues();
            rawPosition = GetRawPosition(deviceMode);

            if (deviceMode == DeviceMode.Tilt)
            {
                // Tilt has its own centre and range. Force and Tandem share forcePositionOffset
                // and forceMaxPositionDistance.
                centeredPosition = rawPosition - tiltPositionOffset;
                normalizedPosition = GetNormalizedPosition(centeredPosition, tiltMaxPositionDistance);
            }
            else
            {
                centeredPosition = rawPosition - forcePositionOffset;
                normalizedPosition = GetNormalizedPosition(centeredPosition, forceMaxPositionDistance);
            }
            // GetFilteredPosition returns its input, so filteredPosition always equals
            // normalizedPosition.
            filteredPosition = GetFilteredPosition(normalizedPosition);
        }
        private void GetRawValues()
        {
            float totalForce = 0;
            float copML;
            float copAP;
            float anteNormal;
            float lateNormal;

            float[,] values = new float[2, 2];
            for (int i = 0; i < 2; i++)
            {
                for (int j = 0; j < 2; j++)
                {
                    // Subtracts the readings captured by ResetOffset. Until that runs, offset is
                    // all zero and raw values pass through.
                    values[i, j] = rawForce[i, j] - offset[i, j];
                    totalForce += values[i, j];
                }
            }
            // A total of 10 or less, such as an empty board, becomes four equal tiny loads. This
            // keeps the divisions below away from zero and puts the CoP at the plate centre: 0.404
            // * 0.0002 / 0.0004 = 0.202. sumForce then reads 0.0004.
            if (totalForce <= 10)
            {
                totalForce = 0.0004f;
                values[0, 0] = 0.0001f;
                values[0, 1] = 0.0001f;
                values[1, 0] = 0.0001f;
                values[1, 1] = 0.0001f;
            }

            //Calculos de CoP 
            copML = SizeY * (values[1, 0] + values[1, 1]) / totalForce;
            // Each axis is the share of load on one side times the plate size, giving metres from
            // 0 to 0.404. The first index selects the ML side and the second the AP side. With 25
            // on every plate, ML = 0.404 * 50 / 100 = 0.202, the default forcePositionOffset, so
            // the centred position is zero.
            copAP = SizeX * (values[0, 1] + values[1, 1]) / totalForce;

            // 45 degrees in radians, used to rotate the CoP axes about the plate centre for tandem
            // stance, so equal loads stay at the centre. For ML 0.3 and AP 0.1: late = 0.202 +
            // 0.7071 * 0.2 = 0.343, ante = 0.202 + 0.7071 * -0.004 = 0.199.
            const float tandemAngle = 45 * (Mathf.PI / 180);
            //Calculo de TandemStance a partir de la transformada de CoP
            lateNormal = Mathf.Cos(tandemAngle) * (copML - SizeY / 2) - Mathf.Sin(tandemAngle) * (copAP - SizeX / 2) + SizeY / 2;
            anteNormal = Mathf.Sin(tandemAngle) * (copML - SizeY / 2) + Mathf.Cos(tandemAngle) * (copAP - SizeX / 2) + SizeX / 2;

            // Keeps the offset-corrected plate values, or the tiny fill values, for the Symmetry
            // log in LoggingHandler.
            force[0, 0] = values[0, 0];
            force[1, 0] = values[1, 0];
            force[0, 1] = values[0, 1];
            force[1, 1] = values[1, 1];
            sumForce = totalForce;

            rawCOPForce = new Vector2(copML, copAP);
            rawTandemForce = new Vector2(lateNormal, anteNormal);
            // Tilt angles are passed through from QTCommunication without scaling.
            rawRotation = new Vector2(angleX, angleY);
        }
        private Vector2 GetRawPosition(DeviceMode currentMode)
        {
            switch (currentMode)
            {
                case DeviceMode.Force:
                    return rawCOPForce;
                case DeviceMode.Tandem:
                    return rawTandemForce;
                case DeviceMode.Tilt:
                    return rawRotation;
                default:
                    Debug.LogWarning("No device mode was found.");
                    return Vector2.zero;
            }
        }
        private Vector2 GetNormalizedPosition(Vector2 rawPos, Vector2 maxPosDistance)
        {
            float x = rawPos.x;
            float y = rawPos.y;

            // Clamp each axis first so a position beyond the range lands on the edge of the -1..1
            // target. For example, x = 0.1 with a limit of 0.065 is treated as 0.065.
            if (x > maxPosDistance.x)
            {
                x = maxPosDistance.x;
            }
            else if (x < -maxPosDistance.x)
            {
                x = -maxPosDistance.x;
            }

            if (y > maxPosDistance.y)
            {
                y = maxPosDistance.y;
            }
            else if (y < -maxPosDistance.y)
            {
                y = -maxPosDistance.y;
            }

            return new Vector2(
                EllevikMathf.TranslateRange(x, -maxPosDistance.x, maxPosDistance.x, -1, 1),
                EllevikMathf.TranslateRange(y, -maxPosDistance.y, maxPosDistance.y, -1, 1)
            );
        }

        /// <summary>
        /// Retrieves the maximum ROM offset as a two element array of integers in the range of [0-5]
        /// </summary>
        /// <returns>
        /// An int[2] array with the MaxROMSetterValue in the range [0-5].
        /// </returns>
        public int[] GetMaxPositionDistanceInInt()
        {
            // Uses the range and limits of the current mode. AwayFromZero rounding sends halves
            // up, so 2.5 becomes 3.
            Vector2 maxPosDistance = forceMaxPositionDistance;
            float minValue = MinForceValue;
            float maxValue = MaxForceValue;
            if (deviceMode == DeviceMode.Tilt)
            {
                maxPosDistance = tiltMaxPositionDistance;
                minValue = MinTiltValue;
                maxValue = MaxTiltValue;
            }
            return new int[] {
                (int)Math.Round(EllevikMathf.TranslateRange(maxPosDistance.x, minValue, maxValue, 0, MaxROMSetterValue), MidpointRounding.AwayFromZero),
                (int)Math.Round(EllevikMathf.TranslateRange(maxPosDistance.y, minValue, maxValue, 0, MaxROMSetterValue), MidpointRounding.AwayFromZero)
            };
        }


        /// <summary>
        /// Maps a setting from 0..MaxROMSetterValue onto the mode's min..max half-range. 0 gives
        /// the minimum and MaxROMSetterValue gives the maximum.
        /// </summary>
        private Vector2 OffsetIntToVector(int MLOffset, int APOffset, float minValue, float maxValue)
        {
            float maxPosDistanceX = EllevikMathf.TranslateRange(MLOffset, 0, MaxROMSetterValue, minValue, maxValue);
            float maxPosDistanceY = EllevikMathf.TranslateRange(APOffset, 0, MaxROMSetterValue, minValue, maxValue);
            return new Vector2(maxPosDistanceX, maxPosDistanceY);
        }

        /// <summary>
        /// Updates the Maximum Position Distance
        /// </summary>
        /// <param name="mlValue">The Value corresponding to the ML.</param>
        /// <param name="apValue">The Value corresponding to the AP.</param>
        public void UpdateMaxPositionDistance(int mlValue, int apValue)
        {
            // Settings outside 0..MaxROMSetterValue are pinned to the nearest bound, and the
            // pinned values are what get recorded.
            if (mlValue > MaxROMSetterValue)
            {
                mlValue = MaxROMSetterValue;
            }
            else if (mlValue < 0)
            {
                mlValue = 0;
            }

            if (apValue > MaxROMSetterValue)
            {
                apValue = MaxROMSetterValue;
            }
            else if (apValue < 0)
            {
                apValue = 0;
            }

            // Records the settings for the current mode. GetLastROMValues returns them for
            // whichever mode is active when asked.
            UpdateLastROMValues(mlValue, apValue, deviceMode);
            if (deviceMode == DeviceMode.Tilt)
            {
                tiltMaxPositionDistance = OffsetIntToVector(mlValue, apValue, MinTiltValue, MaxTiltValue);
            }
            else
            {
                forceMaxPositionDistance = OffsetIntToVector(mlValue, apValue, MinForceValue, MaxForceValue);
            }
        }

        private Vector2 GetFilteredPosition(Vector2 normPosition)
        {
            return normPosition;
        }

        /// <summary>
        /// Initializes the board.
        /// </summary>
        public void InitializeBoard()
        {
            ResetOffset();
        }
        /// <summary>
        /// Resets the offset.
        /// </summary>
        public void ResetOffset()
        {
            // Whatever load is on the board now becomes zero for later readings. A person standing
            // on it while this runs would have their weight subtracted.
            boardInitialized = true;
            for (int i = 0; i < 2; i++)
            {
                for (int j = 0; j < 2; j++)
                {
                    offset[i, j] = rawForce[i, j];
                }
            }
        }
        /// <summary>
        /// Resets the center of the currentMode in use.
        /// </summary>
        public void ResetCenter()
        {
            if (deviceMode == DeviceMode.Tilt)
            {
                // The current raw position becomes the centre, so centredPosition reads zero at
                // this pose until the next reset.
                tiltPositionOffset = rawPosition;
            }
            else
            {
                forcePositionOffset = rawPosition;
            }
        }
        /// <summary>
        /// Zeros the center of pressure (CoP)/Tandem coordinates.
        /// </summary>
        public void ZeroCenter()
        {
            // With a zero offset the centred Force position equals the raw CoP, 0 to 0.404 m per
            // axis.
            forcePositionOffset = new Vector2(0, 0);
        }
        /// <summary>
        /// Centers the defivedePosition to the middle of the rom of the COP
        /// </summary>
        public void MiddleCenter()
        {
            // Same value as the initial forcePositionOffset: the plate midpoint on both axes.
            forcePositionOffset = new Vector2(SizeY / 2, SizeX / 2);
        }

        /// <summary>
        /// Gets the range of motion values of the currentMode in use.
        /// </summary>
        /// <returns>
        /// A int[2] array with the last values in the range[0-5]
        /// </returns>
        public int[] GetLastROMValues()
        {
            if (deviceMode == DeviceMode.Tilt)
            {
                // Returns the stored array itself, so a caller writing into it changes the
                // recorded values.
                return LastTiltROMValues;
            }
            else
            {
                return LastCOPROMValues;
            }
        }
        
        /// <summary>
        /// Updates the range of motion values of the deviceMode in use.
        /// </summary>
        public void UpdateLastROMValues(int lastRomX, int lastRomY, DeviceMode deviceMode)
        {
            // A new array is stored each time, so arrays handed out earlier keep their old values.
            // The parameter hides the deviceMode property.
            int[] romValues = new int[] { lastRomX, lastRomY };
            if (deviceMode == DeviceMode.Tilt)
            {
                LastTiltROMValues = romValues;
            }
            else
            {
                LastCOPROMValues = romValues;
            }
        }
    }
}
