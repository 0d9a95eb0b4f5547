using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assessments
{
    /// <summary>
    /// One logged sample: the position and its time in seconds since logging began. Stored in the
    /// raw payloads.
    /// </summary>
    [Serializable]
    public class LoggedPosition
    {
        public SerializableVector2 position;
        public float time;

        /// <summary>
        /// For reading the stored JSON.
        /// </summary>
        public LoggedPosition()
        {
        }

        public LoggedPosition(Vector2 position, float time)
        {
            this.position = new SerializableVector2(position.x, position.y);
            this.time = time;
        }

        /// <summary>
        /// One entry per logged sample, the first count of them, in order. No sample is dropped,
        /// since the filters and speeds assume one sample every 5 ms.
        /// </summary>
        public static List<LoggedPosition> GetLoggedPositionsList(Vector2[] positions, float[] times, int count)
        {
            List<LoggedPosition> list = new List<LoggedPosition>();

            for (int i = 0; i < count; i++)
            {
                list.Add(new LoggedPosition(positions[i], times[i]));
            }

            return list;
        }
    }
}
