using System;
using System.Collections.Generic;

namespace Assessments
{
    /// <summary>
    /// The stored result of one Limits of Stability session: its trials in the order they were
    /// done.
    /// </summary>
    [Serializable]
    public class LoSPayload : ResultPayload
    {
        public List<LoSPayloadElement> limitsSessions;

        public LoSPayloadElement GetFirstElement()
        {
            return limitsSessions[0];
        }

        public LoSPayloadElement GetLastElement()
        {
            return limitsSessions[GetLastIndex()];
        }

        public int GetLastIndex()
        {
            return limitsSessions.Count - 1;
        }

        /// <summary>
        /// The limit code in [0] and the height in [1]. Every trial of a session has the same, so
        /// they are taken from the first.
        /// </summary>
        public override int[] GetParameters()
        {
            return GetFirstElement().parameters;
        }

        /// <summary>
        /// True when the session's limit code is secondSetting[0].
        /// </summary>
        public bool IsRelevant(int[] secondSetting)
        {
            return GetParameters()[0] == secondSetting[0];
        }
    }

    /// <summary>
    /// One Limits of Stability trial: parameters [limit 1..3, height cm], results the averages
    /// [RT s, MVL °/s, EPE %, MXE %, DCL %], and the per-direction extra results by direction - 1.
    /// </summary>
    [Serializable]
    public class LoSPayloadElement
    {
        public int[] parameters;
        public float[] results;
        public DateTime startDateTime;
        public LoSExtraResult[] losExtraResults;
    }

    /// <summary>
    /// The logged positions of each trial, in the same order as LoSPayload.limitsSessions.
    /// </summary>
    [Serializable]
    public class LoSRawDataPayload
    {
        public List<LoSRawDataPayloadElement> limitsSessions;
    }

    /// <summary>
    /// One trial's segments, one per direction in the order shown, and whether each was reached
    /// (by the same index).
    /// </summary>
    [Serializable]
    public class LoSRawDataPayloadElement
    {
        public List<LoSSegmentData> segmentData;
        public bool[] losPointReached;
    }
}
