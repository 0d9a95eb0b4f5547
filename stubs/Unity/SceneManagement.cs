// Stand-in for UnityEngine.SceneManagement. Scene files are not here: a scene is loaded by running the
// builder that the host registered for its name (Engine.RegisterScene); the objects the builder makes
// belong to that scene, and unloading it destroys them (but not DontDestroyOnLoad ones).
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine
{
    internal sealed class SceneData
    {
        private static int _nextHandle;
        public readonly int handle = ++_nextHandle;
        public string name;
        public bool isLoaded = true;
        public readonly List<GameObject> roots = new List<GameObject>();
    }

    internal static class Scenes
    {
        internal static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        internal static readonly List<SceneData> loaded = new List<SceneData>();
        internal static SceneData dontDestroyOnLoad = new SceneData { name = "DontDestroyOnLoad" };
        internal static SceneData active;
        internal static SceneData building;

        static Scenes() { Reset(); }

        internal static void Reset()
        {
            builders.Clear();
            loaded.Clear();
            dontDestroyOnLoad = new SceneData { name = "DontDestroyOnLoad" };
            active = new SceneData { name = "" };
            loaded.Add(active);
            building = null;
        }

        internal static SceneData SceneForNewObjects => building ?? active;

        internal static void AddRoot(GameObject go, SceneData scene)
        {
            go.sceneData = scene;
            scene?.roots.Add(go);
        }

        internal static void RemoveRoot(GameObject go)
        {
            go.sceneData?.roots.Remove(go);
            go.sceneData = null;
        }

        internal static void MoveToDontDestroyOnLoad(GameObject root)
        {
            if (root.isPrefab) return;
            RemoveRoot(root);
            AddRoot(root, dontDestroyOnLoad);
        }

        /// <summary>Every object in the loaded scenes and DontDestroyOnLoad, parents before children.</summary>
        internal static List<GameObject> AllLiveGameObjects()
        {
            List<GameObject> all = new List<GameObject>();
            List<SceneData> scenes = new List<SceneData>(loaded) { dontDestroyOnLoad };
            foreach (SceneData scene in scenes)
            {
                foreach (GameObject root in scene.roots.ToArray()) Collect(root.transform, all);
            }
            return all;
        }

        private static void Collect(Transform t, List<GameObject> all)
        {
            if (t.destroyed) return;
            all.Add(t.gameObject);
            foreach (Transform child in t.children.ToArray()) Collect(child, all);
        }

        /// <summary>Runs the scene's builder with Awake held back until the builder has wired everything.</summary>
        internal static SceneData Build(string name, Action builder)
        {
            SceneData scene = new SceneData { name = name };
            loaded.Add(scene);
            Engine.RunDeferred(scene, builder);
            return scene;
        }

        internal static void Unload(SceneData scene)
        {
            foreach (GameObject root in scene.roots.ToArray()) Engine.DestroyNow(root);
            scene.isLoaded = false;
            loaded.Remove(scene);
            if (active == scene)
            {
                active = loaded.Count > 0 ? loaded[0] : null;
            }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    public struct Scene
    {
        internal readonly SceneData data;

        internal Scene(SceneData data) { this.data = data; }

        public string name => data?.name;
        public bool isLoaded => data != null && data.isLoaded;
        public override bool Equals(object other) => other is Scene s && s.data == data;
        public override int GetHashCode() => data?.handle ?? 0;
    }

    public static class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => new Scene(Scenes.active);

        public static Scene GetSceneByName(string name) =>
            new Scene(Scenes.loaded.Find(s => s.name == name && s.isLoaded));

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded)
            {
                throw new ArgumentException("SceneManager.SetActiveScene failed; scene '" + scene.name + "' is not loaded and therefore cannot be set active");
            }
            Scenes.active = scene.data;
            return true;
        }

        /// <summary>Loads the scene at the end of this frame.</summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => LoadSceneAsync(sceneName, mode);

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (sceneName == null || !Scenes.builders.TryGetValue(sceneName, out Action builder))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return null;
            }
            AsyncOperation operation = new AsyncOperation();
            Engine.QueueSceneOperation(() =>
            {
                if (mode == LoadSceneMode.Single)
                {
                    foreach (SceneData old in Scenes.loaded.ToArray()) Scenes.Unload(old);
                }
                SceneData scene = Scenes.Build(sceneName, builder);
                if (mode == LoadSceneMode.Single || Scenes.active == null) Scenes.active = scene;
                operation.Complete();
                Invoke(() => sceneLoaded?.Invoke(new Scene(scene), mode));
            });
            return operation;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));

        /// <summary>
        /// Unloading the only loaded scene goes ahead here, and if it was the active scene the
        /// active scene becomes null, while Unity refuses to unload the last loaded scene.
        /// </summary>
        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            if (!scene.isLoaded)
            {
                Debug.LogError("Scene to unload is invalid");
                return null;
            }
            AsyncOperation operation = new AsyncOperation();
            Engine.QueueSceneOperation(() =>
            {
                Scenes.Unload(scene.data);
                operation.Complete();
            });
            return operation;
        }

        private static void Invoke(Action callback)
        {
            try
            {
                callback();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
