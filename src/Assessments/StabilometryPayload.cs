using System;
using System.Collections.Generic;

namespace Assessments
{
    /// <summary>
    /// The stored result of one Stabilometry session: up to four trials, one per condition, by
    /// the trial number in parameters[3] (1 solid surface eyes open, 2 solid surface eyes closed,
    /// 3 soft surface eyes open, 4 soft surface eyes closed). A trial not done is null.
    /// </summary>
    [Serializable]
    public class StabilometryPayload : ResultPayload
    {
        public StabilometryPayloadElement SolidSurfaceEyesOpen;
        public StabilometryPayloadElement SolidSurfaceEyesClosed;
        public StabilometryPayloadElement SoftSurfaceEyesOpen;
        public StabilometryPayloadElement SoftSurfaceEyesClosed;

        /// <summary>
        /// The session's stance and leg in [0] and [1]. Every trial of a session has the same,
        /// so they are taken from the first trial stored.
        /// </summary>
        public override int[] GetParameters()
        {
            for (int condition = 1; condition <= 4; condition++)
            {
                if (GetElement(condition) != null)
                {
                    return GetElement(condition).parameters;
                }
            }
            return null;
        }

        /// <summary>
        /// The parameters of the trial for that condition (1 to 4).
        /// </summary>
        public int[] GetParameters(int condition)
        {
            return GetElement(condition).parameters;
        }

        /// <summary>
        /// True when the session's stance and leg are secondSetting[0] and [1].
        /// </summary>
        public bool IsRelevant(int[] secondSetting)
        {
            int[] parameters = GetParameters();
            return parameters[0] == secondSetting[0] && parameters[1] == secondSetting[1];
        }

        private StabilometryPayloadElement GetElement(int condition)
        {
            switch (condition)
            {
                case 1:
                    return SolidSurfaceEyesOpen;
                case 2:
                    return SolidSurfaceEyesClosed;
                case 3:
                    return SoftSurfaceEyesOpen;
                case 4:
                    return SoftSurfaceEyesClosed;
                default:
                    return null;
            }
        }
    }

    /// <summary>
    /// One Stabilometry trial: parameters [stance, leg, set time s, trial], results [path cm, ML
    /// cm, AP cm, ellipse cm², velocity cm/s, time s].
    /// </summary>
    [Serializable]
    public class StabilometryPayloadElement
    {
        public int[] parameters;
        public float[] results;
        public DateTime startDateTime;
    }

    /// <summary>
    /// The logged centre of pressure of each trial, by the same condition names as
    /// StabilometryPayload.
    /// </summary>
    [Serializable]
    public class StabilometryRawDataPayload
    {
        public List<LoggedPosition> SolidSurfaceEyesOpen;
        public List<LoggedPosition> SolidSurfaceEyesClosed;
        public List<LoggedPosition> SoftSurfaceEyesOpen;
        public List<LoggedPosition> SoftSurfaceEyesClosed;
    }
}
