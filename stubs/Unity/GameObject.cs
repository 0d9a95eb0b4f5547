// Stand-in for UnityEngine.GameObject: a named node holding components, with its own active flag,
// a tag, and a scene (the scene of its root).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfFlag = true;
        internal SceneData sceneData;
        internal bool isPrefab;
        private Transform _transform;

        public GameObject(string name) : this(name, Array.Empty<Type>()) { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            bool rect = Array.Exists(components, t => typeof(RectTransform).IsAssignableFrom(t));
            _transform = rect ? new RectTransform() : new Transform();
            Attach(_transform);
            Scenes.AddRoot(this, Scenes.SceneForNewObjects);
            foreach (Type type in components)
            {
                if (!typeof(Transform).IsAssignableFrom(type))
                {
                    AddComponent(type);
                }
            }
        }

        /// <summary>Clone constructor: no scene, no components.</summary>
        internal GameObject(bool raw) { }

        public Transform transform => _transform;

        public GameObject gameObject => this;

        /// <summary>
        /// This stub accepts any tag string; Unity throws when the tag is not defined in the Tag
        /// Manager.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public bool activeSelf => activeSelfFlag;

        /// <summary>True when this object and all its parents are active and it is not a prefab.</summary>
        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = _transform; t != null; t = t.parentInternal)
                {
                    GameObject go = t.gameObjectInternal;
                    if (!go.activeSelfFlag || go.isPrefab || go.destroyed) return false;
                }
                return true;
            }
        }

        public SceneManagement.Scene scene => new SceneManagement.Scene(_transform.root.gameObject.sceneData);

        public void SetActive(bool value)
        {
            if (activeSelfFlag == value) return;
            bool wasActive = activeInHierarchy;
            activeSelfFlag = value;
            bool isActive = activeInHierarchy;
            if (!wasActive && isActive) Engine.Activate(this);
            else if (wasActive && !isActive) Engine.Deactivate(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            foreach (RequireComponent require in componentType.GetCustomAttributes<RequireComponent>(true))
            {
                // Only the first type of each RequireComponent is added here; Unity adds every
                // type the attribute names.
                if (require.m_Type0 != null && GetComponent(require.m_Type0) == null) AddComponent(require.m_Type0);
            }
            if (typeof(RectTransform).IsAssignableFrom(componentType))
            {
                return _transform as RectTransform ?? ReplaceTransform(new RectTransform());
            }
            Component component = (Component)Activator.CreateInstance(componentType, true);
            Attach(component);
            Engine.ComponentAdded(component);
            return component;
        }

        internal void Attach(Component component)
        {
            component.gameObjectInternal = this;
            if (component is Transform t) _transform = t;
            components.Add(component);
        }

        /// <summary>Swaps the Transform for a RectTransform, keeping its place, values and children.</summary>
        private RectTransform ReplaceTransform(RectTransform rect)
        {
            Transform old = _transform;
            rect.CopyFrom(old);
            components[components.IndexOf(old)] = rect;
            rect.gameObjectInternal = this;
            _transform = rect;
            old.destroyed = true;
            return rect;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
            {
                if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> found = new List<T>();
            foreach (Component c in components)
            {
                if (!c.destroyed && c is T t) found.Add(t);
            }
            return found.ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            if (!includeInactive && !activeInHierarchy) return default;
            T own = GetComponent<T>();
            if (own != null) return own;
            foreach (Transform child in _transform.children)
            {
                T found = child.gameObject.GetComponentInChildren<T>(includeInactive);
                if (found != null) return found;
            }
            return default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> found = new List<T>();
            CollectInChildren(found, includeInactive);
            return found.ToArray();
        }

        private void CollectInChildren<T>(List<T> found, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return;
            found.AddRange(GetComponents<T>());
            foreach (Transform child in _transform.children)
            {
                child.gameObject.CollectInChildren(found, includeInactive);
            }
        }

        /// <summary>
        /// This walk also returns components on inactive objects; Unity's overload without
        /// includeInactive skips inactive GameObjects.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (Transform t = _transform; t != null; t = t.parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }

        /// <summary>The first active object of that name in the loaded scenes; "a/b" follows a path.</summary>
        public static GameObject Find(string name)
        {
            string[] path = name.Split('/');
            foreach (GameObject go in Scenes.AllLiveGameObjects())
            {
                if (go.name == path[path.Length - 1] && go.activeInHierarchy && MatchesPath(go.transform, path)) return go;
            }
            return null;
        }

        private static bool MatchesPath(Transform t, string[] path)
        {
            for (int i = path.Length - 1; i >= 0; i--)
            {
                if (t == null || t.name != path[i]) return false;
                t = t.parent;
            }
            return true;
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            List<GameObject> found = new List<GameObject>();
            foreach (GameObject go in Scenes.AllLiveGameObjects())
            {
                // An unknown tag gives an empty array here; Unity throws when the tag is not
                // defined.
                if (go.tag == tag && go.activeInHierarchy) found.Add(go);
            }
            return found.ToArray();
        }
    }
}
