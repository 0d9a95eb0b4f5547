// Stand-in for Unity's player: the part the host drives. It is not a Unity API. The host registers
// scene builders, builds prefabs, and runs the frame loop in real time (about 60 frames a second);
// each frame calls the scripts' messages in Unity's order: FixedUpdate (at Time.fixedDeltaTime, to
// scripts already started), Start, Update, coroutines, Invoke, LateUpdate, end-of-frame coroutines,
// then destroys and scene loads.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class Engine
    {
        private const float FrameSeconds = 1f / 60f;
        private const float MaximumDeltaTime = 1f / 3f;

        private static readonly List<MonoBehaviour> Live = new List<MonoBehaviour>();
        private static readonly List<(Object target, float time)> PendingDestroys = new List<(Object, float)>();
        private static readonly List<(MonoBehaviour owner, string method, float time)> PendingInvokes = new List<(MonoBehaviour, string, float)>();
        private static readonly List<Action> PendingSceneOperations = new List<Action>();
        private static readonly Stopwatch Clock = Stopwatch.StartNew();
        private static double _lastFrameSeconds = -1;
        private static float _fixedAccumulator;
        private static int _deferDepth;

        /// <summary>Makes the builder the way to load the scene of that name.</summary>
        public static void RegisterScene(string name, Action builder) => Scenes.builders[name] = builder;

        /// <summary>Builds objects in the active scene as a scene load does: Awake and OnEnable run after the builder has wired them.</summary>
        public static void Build(Action builder) => RunDeferred(Scenes.active, builder);

        /// <summary>Marks an object as a prefab: it never runs, and Instantiate makes active copies of it.</summary>
        public static GameObject Prefab(GameObject go)
        {
            go.isPrefab = true;
            Scenes.RemoveRoot(go);
            return go;
        }

        public static void Step()
        {
            double now = Clock.Elapsed.TotalSeconds;
            float unscaled = _lastFrameSeconds < 0 ? FrameSeconds : (float)Math.Min(now - _lastFrameSeconds, MaximumDeltaTime);
            _lastFrameSeconds = now;
            Time.BeginFrame(unscaled);

            _fixedAccumulator += Time.deltaTime;
            Time.inFixedStep = true;
            // At most ten fixed steps run per frame here, and any time left over stays in the
            // accumulator; Unity sets no such count and bounds catch-up through
            // Time.maximumDeltaTime.
            for (int steps = 0; _fixedAccumulator >= Time.fixedDeltaTime && steps < 10; steps++)
            {
                _fixedAccumulator -= Time.fixedDeltaTime;
                Time.fixedTime += Time.fixedDeltaTime;
                SendToAll("FixedUpdate");
                try { PhysicsWorld.Step(); }
                catch (Exception e) { Debug.LogException(e); }
                Coroutines.Resume(Coroutine.Wait.FixedUpdate);
            }
            Time.inFixedStep = false;

            Input.BeginFrame();
            foreach (MonoBehaviour mb in Live.ToArray())
            {
                if (!mb.started && mb.enabledState && !mb.destroyed)
                {
                    mb.started = true;
                    Send(mb, "Start");
                }
            }
            SendToAll("Update");
            Coroutines.Resume(null);
            RunInvokes();
            SendToAll("LateUpdate");
            Coroutines.Resume(Coroutine.Wait.EndOfFrame);
            // Pending destroys run after the end-of-frame coroutines here, so those coroutines
            // still see objects destroyed this frame; Unity destroys them before rendering, which
            // comes ahead of WaitForEndOfFrame.
            RunDestroys();
            RunSceneOperations();
            Input.EndFrame();

            double wait = _lastFrameSeconds + FrameSeconds - Clock.Elapsed.TotalSeconds;
            if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
        }

        public static void RunFrames(int frames)
        {
            for (int i = 0; i < frames; i++) Step();
        }

        /// <summary>Runs frames for the given real time.</summary>
        public static void RunFor(float seconds)
        {
            double end = Clock.Elapsed.TotalSeconds + seconds;
            while (Clock.Elapsed.TotalSeconds < end) Step();
        }

        /// <summary>Runs frames until the condition holds (true) or the real time runs out (false).</summary>
        public static bool RunUntil(Func<bool> condition, float timeoutSeconds = 10f)
        {
            double end = Clock.Elapsed.TotalSeconds + timeoutSeconds;
            while (!condition())
            {
                if (Clock.Elapsed.TotalSeconds > end) return false;
                Step();
            }
            return true;
        }

        /// <summary>Stops the player: OnApplicationQuit, then every object is destroyed and PlayerPrefs saved.</summary>
        public static void Quit()
        {
            foreach (MonoBehaviour mb in Live.ToArray()) Send(mb, "OnApplicationQuit");
            List<SceneData> scenes = new List<SceneData>(Scenes.loaded) { Scenes.dontDestroyOnLoad };
            foreach (SceneData scene in scenes)
            {
                foreach (GameObject root in scene.roots.ToArray()) DestroyNow(root);
            }
            PlayerPrefs.Save();
        }

        /// <summary>Quits, then starts afresh: no scenes registered, time and input back at zero.</summary>
        public static void Reset()
        {
            Quit();
            Live.Clear();
            PendingDestroys.Clear();
            PendingInvokes.Clear();
            PendingSceneOperations.Clear();
            Coroutines.Reset();
            Scenes.Reset();
            Input.Reset();
            Time.Reset();
            PhysicsWorld.Reset();
            _lastFrameSeconds = -1;
            _fixedAccumulator = 0f;
        }

        internal static void RunDeferred(SceneData scene, Action builder)
        {
            SceneData previous = Scenes.building;
            Scenes.building = scene;
            _deferDepth++;
            try
            {
                builder();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                _deferDepth--;
                Scenes.building = previous;
            }
            if (_deferDepth == 0)
            {
                foreach (GameObject root in scene.roots.ToArray()) Activate(root);
            }
        }

        internal static void QueueSceneOperation(Action operation) => PendingSceneOperations.Add(operation);

        internal static void QueueDestroy(Object target, float delay) => PendingDestroys.Add((target, Time.time + delay));

        internal static void Invoke(MonoBehaviour owner, string method, float delay) => PendingInvokes.Add((owner, method, Time.time + delay));

        /// <summary>Awake and OnEnable for the scripts under this object that are active in the hierarchy.</summary>
        internal static void Activate(GameObject go)
        {
            if (_deferDepth > 0 || !go.activeInHierarchy) return;
            foreach (Component c in go.components.ToArray())
            {
                if (c is MonoBehaviour mb && !mb.destroyed) Wake(mb);
            }
            foreach (Transform child in go.transform.children.ToArray()) Activate(child.gameObject);
        }

        private static void Wake(MonoBehaviour mb)
        {
            if (!mb.gameObject.activeInHierarchy) return;
            if (!mb.awoken)
            {
                mb.awoken = true;
                Live.Add(mb);
                Send(mb, "Awake");
            }
            if (mb.enabled && !mb.enabledState && !mb.destroyed && mb.gameObject.activeInHierarchy)
            {
                mb.enabledState = true;
                Send(mb, "OnEnable");
            }
        }

        /// <summary>OnDisable for the enabled scripts under this object; their coroutines stop.</summary>
        internal static void Deactivate(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                if (c is MonoBehaviour mb)
                {
                    Disable(mb);
                    Coroutines.StopAll(mb);
                }
            }
            foreach (Transform child in go.transform.children.ToArray()) Deactivate(child.gameObject);
        }

        private static void Disable(MonoBehaviour mb)
        {
            if (!mb.enabledState) return;
            mb.enabledState = false;
            Send(mb, "OnDisable");
        }

        internal static void ComponentAdded(Component c)
        {
            if (c is MonoBehaviour mb && _deferDepth == 0) Wake(mb);
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!(b is MonoBehaviour mb) || !mb.awoken || mb.destroyed) return;
            if (mb.enabled) Wake(mb);
            else Disable(mb);
        }

        internal static void DestroyNow(Object target)
        {
            if (target == null) return;
            switch (target)
            {
                case GameObject go:
                    Deactivate(go);
                    DestroyTree(go);
                    if (go.transform.parentInternal != null) go.transform.parentInternal.children.Remove(go.transform);
                    else Scenes.RemoveRoot(go);
                    break;
                case MonoBehaviour mb:
                    Disable(mb);
                    DestroyComponent(mb);
                    mb.gameObject.components.Remove(mb);
                    break;
                case Transform _:
                    Debug.LogError("Destroying the transform component is not allowed.");
                    break;
                case Component c:
                    c.destroyed = true;
                    c.gameObject.components.Remove(c);
                    break;
                default:
                    target.destroyed = true;
                    break;
            }
        }

        private static void DestroyTree(GameObject go)
        {
            foreach (Component c in go.components.ToArray()) DestroyComponent(c);
            foreach (Transform child in go.transform.children.ToArray()) DestroyTree(child.gameObject);
            go.destroyed = true;
        }

        private static void DestroyComponent(Component c)
        {
            if (c.destroyed) return;
            if (c is MonoBehaviour mb)
            {
                Coroutines.StopAll(mb);
                if (mb.awoken) Send(mb, "OnDestroy");
                Live.Remove(mb);
            }
            c.destroyed = true;
        }

        private static void RunDestroys()
        {
            foreach (var pending in PendingDestroys.ToArray())
            {
                if (pending.time <= Time.time)
                {
                    PendingDestroys.Remove(pending);
                    DestroyNow(pending.target);
                }
            }
        }

        private static void RunInvokes()
        {
            foreach (var pending in PendingInvokes.ToArray())
            {
                if (pending.time > Time.time) continue;
                PendingInvokes.Remove(pending);
                if (pending.owner != null && pending.owner.gameObject.activeInHierarchy) Send(pending.owner, pending.method);
            }
        }

        private static void RunSceneOperations()
        {
            while (PendingSceneOperations.Count > 0)
            {
                Action operation = PendingSceneOperations[0];
                PendingSceneOperations.RemoveAt(0);
                operation();
            }
        }

        private static void SendToAll(string message)
        {
            foreach (MonoBehaviour mb in Live.ToArray())
            {
                if (mb.enabledState && !mb.destroyed && mb.started) Send(mb, message);
            }
        }

        /// <summary>Calls the named message on the script if it has one; a returned IEnumerator runs as a coroutine.</summary>
        public static void Send(MonoBehaviour target, string message, params object[] args)
        {
            MethodInfo method = Messages.Find(target.GetType(), message);
            if (method == null) return;
            try
            {
                object result = method.Invoke(target, method.GetParameters().Length == 0 ? null : args);
                if (result is IEnumerator routine) target.StartCoroutine(routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
        }
    }

    internal static class Messages
    {
        private static readonly Dictionary<(Type, string), MethodInfo> Cache = new Dictionary<(Type, string), MethodInfo>();

        internal static MethodInfo Find(Type type, string name)
        {
            lock (Cache)
            {
                if (Cache.TryGetValue((type, name), out MethodInfo cached)) return cached;
                MethodInfo found = null;
                for (Type t = type; t != null && found == null; t = t.BaseType)
                {
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition)
                        {
                            found = m;
                            break;
                        }
                    }
                }
                Cache[(type, name)] = found;
                return found;
            }
        }
    }
}
