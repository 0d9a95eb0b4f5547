using System;
using UnityEngine;

namespace Assessments
{
    /// <summary>
    /// A position as two plain fields, so that it can be written to and read from the stored JSON.
    /// </summary>
    [Serializable]
    public struct SerializableVector2
    {
        public float x;
        public float y;

        public SerializableVector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public Vector2 GetVector2()
        {
            return new Vector2(x, y);
        }
    }
}
