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
        }

        public virtual void Dispose()
        {
            Engine.Reset();
        }
    }
}
