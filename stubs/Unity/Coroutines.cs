// Stand-in for Unity's coroutines and yield instructions. StartCoroutine runs the routine up to its
// first yield at once; the player loop resumes it when what it yielded is over: null (next frame),
// WaitForSeconds (game time), WaitForSecondsRealtime, WaitUntil, WaitForEndOfFrame,
// WaitForFixedUpdate, a nested IEnumerator or Coroutine, or an AsyncOperation.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private readonly float _seconds;
        private float _until = -1f;

        public WaitForSecondsRealtime(float time) { _seconds = time; }

        public override bool keepWaiting
        {
            get
            {
                if (_until < 0f) _until = Time.realtimeSinceStartup + _seconds;
                if (Time.realtimeSinceStartup < _until) return true;
                _until = -1f;
                return false;
            }
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> _predicate;
        public WaitUntil(Func<bool> predicate) { _predicate = predicate; }
        public override bool keepWaiting => !_predicate();
    }

    /// <summary>A scene load or unload, or (in Networking) a web request; done when its work has finished.</summary>
    public class AsyncOperation : YieldInstruction
    {
        private bool _done;

        public virtual bool isDone => _done;

        internal void Complete()
        {
            _done = true;
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal enum Wait { NextFrame, Seconds, EndOfFrame, FixedUpdate, Custom, Async, Routine }

        internal readonly MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal Wait wait;
        internal object waitOn;
        internal float resumeTime;
        internal int waitFrame;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }
    }

    internal static class Coroutines
    {
        private static readonly List<Coroutine> Running = new List<Coroutine>();

        internal static void Reset() => Running.Clear();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine co = new Coroutine(owner, routine);
            Running.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine co in Running)
            {
                if (ReferenceEquals(co.owner, owner)) co.done = true;
            }
        }

        /// <summary>Runs the routine until it yields something that is not over yet, or ends.</summary>
        private static void Advance(Coroutine co)
        {
            while (!co.done)
            {
                if (co.stack.Count == 0 || !Object.IsAlive(co.owner))
                {
                    co.done = true;
                    return;
                }
                IEnumerator top = co.stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    co.done = true;
                    return;
                }
                if (!moved)
                {
                    co.stack.Pop();
                    continue;
                }
                object yielded = top.Current;
                co.waitOn = yielded;
                switch (yielded)
                {
                    case CustomYieldInstruction _:
                        co.wait = Coroutine.Wait.Custom;
                        return;
                    case IEnumerator nested:
                        co.stack.Push(nested);
                        continue;
                    case Coroutine other:
                        if (other.done) continue;
                        co.wait = Coroutine.Wait.Routine;
                        return;
                    case WaitForSeconds seconds:
                        co.wait = Coroutine.Wait.Seconds;
                        // In this stub, a wait that is already over, such as 0 seconds, resumes in
                        // the same frame's coroutine pass if it began before that pass. Unity
                        // waits at least one frame.
                        co.resumeTime = Time.time + seconds.seconds;
                        return;
                    case WaitForEndOfFrame _:
                        co.wait = Coroutine.Wait.EndOfFrame;
                        return;
                    case WaitForFixedUpdate _:
                        co.wait = Coroutine.Wait.FixedUpdate;
                        return;
                    case AsyncOperation _:
                        co.wait = Coroutine.Wait.Async;
                        return;
                    default:
                        co.wait = Coroutine.Wait.NextFrame;
                        co.waitFrame = Time.frameCount;
                        return;
                }
            }
        }

        private static bool Ready(Coroutine co)
        {
            switch (co.wait)
            {
                case Coroutine.Wait.NextFrame: return co.waitFrame < Time.frameCount;
                case Coroutine.Wait.Seconds: return Time.time >= co.resumeTime;
                case Coroutine.Wait.Custom: return !((CustomYieldInstruction)co.waitOn).keepWaiting;
                case Coroutine.Wait.Async: return ((AsyncOperation)co.waitOn).isDone;
                case Coroutine.Wait.Routine: return ((Coroutine)co.waitOn).done;
                default: return false;
            }
        }

        /// <summary>Resumes the routines waiting on the given kind of moment (null: the update-phase kinds).</summary>
        internal static void Resume(Coroutine.Wait? phase)
        {
            foreach (Coroutine co in Running.ToArray())
            {
                if (co.done) continue;
                bool ready = phase.HasValue ? co.wait == phase.Value : Ready(co);
                if (ready) Advance(co);
            }
            Running.RemoveAll(c => c.done);
        }
    }
}
