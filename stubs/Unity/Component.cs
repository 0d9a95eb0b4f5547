// Stand-in for UnityEngine.Component, Behaviour and MonoBehaviour. The player loop in Engine.cs calls
// their messages (Awake, OnEnable, Start, Update, ...) by name, private ones too.
using System;
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject gameObjectInternal;

        public GameObject gameObject => gameObjectInternal;

        public Transform transform => gameObjectInternal?.transform;

        public override string name
        {
            get => gameObjectInternal != null ? gameObjectInternal.name : base.name;
            set { if (gameObjectInternal != null) gameObjectInternal.name = value; else base.name = value; }
        }

        public string tag
        {
            get => gameObjectInternal.tag;
            set => gameObjectInternal.tag = value;
        }

        public T GetComponent<T>() => gameObjectInternal.GetComponent<T>();

        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObjectInternal.GetComponentInChildren<T>(includeInactive);

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObjectInternal.GetComponentsInChildren<T>(includeInactive);

        public T GetComponentInParent<T>() => gameObjectInternal.GetComponentInParent<T>();
    }

    public class Behaviour : Component
    {
        private bool _enabled = true;

        /// <summary>Enabling or disabling sends OnEnable / OnDisable when the object is active.</summary>
        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                Engine.EnabledChanged(this);
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;
        internal bool enabledState;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (gameObjectInternal == null || !gameObjectInternal.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            return Coroutines.Start(this, routine);
        }

        public Coroutine StartCoroutine(string methodName)
        {
            MethodInfo method = Messages.Find(GetType(), methodName);
            if (method == null)
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            return StartCoroutine((IEnumerator)method.Invoke(this, null));
        }

        public void StopAllCoroutines() => Coroutines.StopAll(this);

        /// <summary>Calls the named method after time seconds of game time.</summary>
        public void Invoke(string methodName, float time) => Engine.Invoke(this, methodName, time);

    }
}
