using System;
using UnityEngine;
using Xunit;

// The code keeps its state in statics (LocationPointer, the engine, the board ports): one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>Each test starts and ends with a fresh player.</summary>
    public abstract class EngineTest : IDisposable
    {
        protected EngineTest()
        {
            Engine.Reset();
            PlayerPrefs.DeleteAll();
        }

        /// <summary>Sets a field as a scene would (serialized private fields too).</summary>
        protected static void Set(object target, string field, object value) => Example.Program.Set(target, field, value);

        /// <summary>A new object with that component, under the parent if one is given.</summary>
        protected static T Add<T>(string name, Transform parent = null) where T : Component
        {
            GameObject go = new GameObject(name);
            if (parent != null) go.transform.SetParent(parent, false);
            return go.AddComponent<T>();
        }

        public virtual void Dispose()
        {
            Engine.Reset();
        }
    }
}
