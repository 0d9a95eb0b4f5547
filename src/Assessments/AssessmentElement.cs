/*
 * Holds the settings and outcome of one assessment run. Set methods fill parameters with a
 * type-specific layout before the run, and Save methods replace results with a fixed-order array
 * afterwards, so any reader must know each type's index order. GetHeight, SetHeight and BasicClone
 * all rely on those layouts: height sits at index 1 for limits of stability and at index 0 for
 * symmetry and five-times-sit-to-stand.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assessments
{
    public class AssessmentElement
    {
        public AssessmentType type;
        public int[] parameters;
        public float[] results;
        public DateTime startDateTime;
        public bool[] losPointReached;
        public LoSExtraResult[] losExtraResults;
        public List<LoggedPosition> stabilometryLoggedPositions;
        public List<LoSSegmentData> limitsOfStabilityLoggedPositions;

        public AssessmentElement(AssessmentType type)
        {
            this.type = type;
        }

        #region Save RESULTS
        #region STABILOMETRY
        public void SaveStabilometryResults(float path, float MLvalue, float APvalue, float ellipse, float velocity, float testTime, List<LoggedPosition> loggedPositions)
        {
            // Index order of results is 0 path, 1 ML, 2 AP, 3 ellipse, 4 velocity, 5 test time;
            // the logged positions list is kept by reference.
            results = new float[] { path, MLvalue, APvalue, ellipse, velocity, testTime };
            stabilometryLoggedPositions = loggedPositions;
        }
        #endregion

        #region LIMITS_OF_STABILITY
        public void SaveLimitsOfStabilityResults(float averageRT, float averageMVL, float averageEPE, float averageMXE, float averageDCL, List<LoSSegmentData> limitsOfStabilityLoggedPositions)
        {
            results = new float[] { averageRT, averageMVL, averageEPE, averageMXE, averageDCL };
            this.limitsOfStabilityLoggedPositions = limitsOfStabilityLoggedPositions;
        }
        #endregion

        #region mCTSIB
        public void SavemCTSIBResults(float score, float condition1Time, float condition2Time, float condition3Time, float condition4Time)
        {
            results = new float[] { score, condition1Time, condition2Time, condition3Time, condition4Time };
        }
        #endregion

        #region SYMMETRY
        public void SaveSymmetryResults(float left, float right)
        {
            results = new float[] { left, right };
        }
        #endregion

        #region STEPPING
        public void SaveSteppingResults(float tempo, float steps, float time)
        {
            results = new float[] { tempo, steps, time };
        }
        #endregion

        #region 5TSTS
        public void Save5TSTSResults(float testTime)
        {
            results = new float[] { testTime };
        }
        #endregion

        #region ROM_COP
        public void SaveROMCOPResults(float MLresult, float APresult)
        {
            results = new float[] { MLresult, APresult };
        }
        #endregion

        #region ROM_TILT
        public void SaveROMTiltResults(float minML, float maxML, float minAP, float maxAP)
        {
            // Stored as magnitudes, so a minimum of -4.5 and a maximum of 4.5 both become 4.5 and
            // the sign of each limit is lost.
            results = new float[] { Mathf.Abs(minML), Mathf.Abs(maxML), Mathf.Abs(minAP), Mathf.Abs(maxAP) };
        }
        #endregion

        #endregion

        #region Set FOR ASSESSMENT
        #region STABILOMETRY
        public void SetStabilometry(int pose, int leg, int maxTestTime)
        {
            // Pose 1 clears the leg choice to 0 whatever was passed, and the fourth parameter is
            // always 1.
            if (pose == 1)
            {
                leg = 0;
            }
            parameters = new int[] { pose, leg, maxTestTime, 1 };
        }
        #endregion

        #region LIMITS_OF_STABILITY
        public void SetLimitsOfStability(int losPercentage, int height)
        {
            parameters = new int[] { losPercentage, height };
            // Both arrays have one entry per target, eight each, and start as all false and all
            // null.
            losPointReached = new bool[8];
            losExtraResults = new LoSExtraResult[8];
        }
        #endregion

        #region STEPPING
        public void SetStepping(int testTime)
        {
            parameters = new int[] { testTime };
        }
        #endregion

        #region SYMMETRY
        public void SetSymmetry(int height)
        {
            parameters = new int[] { height };
        }
        #endregion

        #region FTSTS
        public void SetFTSTS(int height)
        {
            parameters = new int[] { height };
        }
        #endregion

        /// <summary>
        /// Reads the height from the type's parameter layout and returns -1 for types that carry no
        /// height; it assumes the matching Set method has already run.
        /// </summary>
        public float GetHeight()
        {
            switch (type)
            {
                // Height is needed
                case AssessmentType.LimitsOfStability:
                    return parameters[1];
                case AssessmentType.Symmetry:
                    return parameters[0];
                case AssessmentType.FiveTimesSitToStand:
                    return parameters[0];
                default:
                    return -1;
            }
        }

        /// <summary>
        /// Builds a fresh element with the same settings but no results or logs, by replaying the
        /// Set method for the type. For stabilometry only the first three parameters are passed, so
        /// the fourth is reset to 1 and the pose-1 rule applies again. Limits of stability also
        /// gets new, empty point arrays. Any type not listed keeps null parameters in the clone.
        /// </summary>
        public AssessmentElement BasicClone()
        {
            AssessmentElement clone = new AssessmentElement(type);

            if (type == AssessmentType.Stabilometry)
                clone.SetStabilometry(parameters[0], parameters[1], parameters[2]);

            else if (type == AssessmentType.LimitsOfStability)
                clone.SetLimitsOfStability(parameters[0], parameters[1]);

            else if (type == AssessmentType.Stepping)
                clone.SetStepping(parameters[0]);

            else if (type == AssessmentType.Symmetry)
                clone.SetSymmetry(parameters[0]);

            else if (type == AssessmentType.FiveTimesSitToStand)
                clone.SetFTSTS(parameters[0]);


            return clone;
        }

        public void SetHeight(float newHeight)
        {
            // The height is rounded first, so 172.6 becomes 173. Nothing is written while
            // parameters is still null (before any Set method) or when the array is too short for
            // the type's height slot.
            int roundedHeight = Mathf.RoundToInt(newHeight);

            if (parameters == null)
                return;

            switch (type)
            {
                // Height is needed
                case AssessmentType.LimitsOfStability:
                    if (parameters.Length > 1)
                        parameters[1] = roundedHeight;
                    break;

                case AssessmentType.Symmetry:
                case AssessmentType.FiveTimesSitToStand:
                    if (parameters.Length > 0)
                        parameters[0] = roundedHeight;
                    break;
            }
        }
        #endregion
    }
}
