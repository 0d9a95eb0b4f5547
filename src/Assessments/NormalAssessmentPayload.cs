using System;

namespace Assessments
{
    /// <summary>
    /// The stored result of the assessments with one result set per session: mCTSIB, Symmetry,
    /// Stepping, Five Times Sit To Stand and ROM COP. The slots are AssessmentElement's.
    /// </summary>
    [Serializable]
    public class NormalAssessmentPayload : ResultPayload
    {
        /// <summary>
        /// Null for the assessments that set none (mCTSIB, ROM COP).
        /// </summary>
        public int[] parameters;
        public float[] results;
        public DateTime startDateTime;

        public override int[] GetParameters()
        {
            return parameters;
        }

        /// <summary>
        /// Used for Stepping, whose second setting is the duration in parameters[0].
        /// </summary>
        public bool IsRelevant(int[] secondSetting)
        {
            return parameters[0] == secondSetting[0];
        }
    }
}
