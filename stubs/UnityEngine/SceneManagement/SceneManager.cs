// Stand-in for UnityEngine.SceneManagement: scenes are built by the project's scene builders registered by name;
// loads take effect at the start of the next frame, as in Unity.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public struct Scene
    {
        internal int handle;

        public string name
        {
            get { return SceneManager.NameOf(handle); }
        }

        public int buildIndex
        {
            get { return SceneManager.BuildIndexOf(name); }
        }

        public bool isLoaded
        {
            get { return SceneManager.IsLoaded(handle); }
        }

        public bool IsValid()
        {
            return handle != 0;
        }

        public GameObject[] GetRootGameObjects()
        {
            int h = handle;
            return EngineLoop.LiveGameObjects().Where(g => g.transform.parent == null && g.scene.handle == h).ToArray();
        }

        public static bool operator ==(Scene a, Scene b)
        {
            return a.handle == b.handle;
        }

        public static bool operator !=(Scene a, Scene b)
        {
            return a.handle != b.handle;
        }

        public override bool Equals(object obj)
        {
            return obj is Scene s && s.handle == handle;
        }

        public override int GetHashCode()
        {
            return handle;
        }
    }

    public static class SceneManager
    {
        private static readonly List<KeyValuePair<string, Action>> builders = new List<KeyValuePair<string, Action>>();
        private static readonly Dictionary<int, string> loaded = new Dictionary<int, string>();
        private static readonly List<KeyValuePair<string, LoadSceneMode>> pending = new List<KeyValuePair<string, LoadSceneMode>>();
        private static readonly List<AsyncOperation> pendingOperations = new List<AsyncOperation>();
        private static int nextHandle = 2;
        private static Scene active;
        private static Scene building;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;
        public static event Action<Scene, Scene> activeSceneChanged;

        internal static readonly Scene DontDestroyScene = new Scene { handle = 1 };

        // The project's scene code hands each scene's builder to the engine, in build order.
        public static void RegisterSceneBuilder(string sceneName, Action build)
        {
            builders.RemoveAll(b => b.Key == sceneName);
            builders.Add(new KeyValuePair<string, Action>(sceneName, build));
        }

        public static int sceneCount
        {
            get { return loaded.Count; }
        }

        public static int sceneCountInBuildSettings
        {
            get { return builders.Count; }
        }

        internal static Scene SceneForNewObjects
        {
            get { return building.IsValid() ? building : active; }
        }

        public static Scene GetActiveScene()
        {
            return active;
        }

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded)
            {
                return false;
            }
            Scene previous = active;
            active = scene;
            activeSceneChanged?.Invoke(previous, scene);
            return true;
        }

        public static Scene GetSceneAt(int index)
        {
            return new Scene { handle = loaded.Keys.ElementAt(index) };
        }

        public static Scene GetSceneByName(string name)
        {
            foreach (var pair in loaded)
            {
                if (pair.Value == name)
                {
                    return new Scene { handle = pair.Key };
                }
            }
            return default(Scene);
        }

        public static void LoadScene(string sceneName)
        {
            LoadScene(sceneName, LoadSceneMode.Single);
        }

        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            if (BuildIndexOf(sceneName) < 0)
            {
                // Unity logs this message as an error and loads nothing instead of throwing; here
                // a caller gets an ArgumentException.
                throw new ArgumentException("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings");
            }
            pending.Add(new KeyValuePair<string, LoadSceneMode>(sceneName, mode));
            pendingOperations.Add(null);
        }

        public static void LoadScene(int sceneBuildIndex)
        {
            LoadScene(builders[sceneBuildIndex].Key, LoadSceneMode.Single);
        }

        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode)
        {
            LoadScene(builders[sceneBuildIndex].Key, mode);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            return LoadSceneAsync(sceneName, LoadSceneMode.Single);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            LoadScene(sceneName, mode);
            var op = new AsyncOperation();
            pendingOperations[pendingOperations.Count - 1] = op;
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            return UnloadSceneAsync(GetSceneByName(sceneName));
        }

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            // The unload and the operation's completion happen at once here, while Unity spreads
            // them over later frames.
            var op = new AsyncOperation();
            if (scene.isLoaded)
            {
                Unload(scene);
            }
            op.Complete();
            return op;
        }

        internal static string NameOf(int handle)
        {
            if (handle == DontDestroyScene.handle)
            {
                return "DontDestroyOnLoad";
            }
            return loaded.TryGetValue(handle, out string n) ? n : null;
        }

        internal static int BuildIndexOf(string name)
        {
            return builders.FindIndex(b => b.Key == name);
        }

        internal static bool IsLoaded(int handle)
        {
            return loaded.ContainsKey(handle);
        }

        // Runs the loads asked for since the last frame.
        internal static void ProcessPending()
        {
            while (pending.Count > 0)
            {
                var request = pending[0];
                var op = pendingOperations[0];
                pending.RemoveAt(0);
                pendingOperations.RemoveAt(0);
                Load(request.Key, request.Value);
                op?.Complete();
            }
        }

        private static void Load(string sceneName, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (var handle in loaded.Keys.ToArray())
                {
                    Unload(new Scene { handle = handle });
                }
            }
            var scene = new Scene { handle = nextHandle++ };
            loaded[scene.handle] = sceneName;
            if (mode == LoadSceneMode.Single || !active.IsValid())
            {
                // The active scene changes without raising activeSceneChanged, unlike Unity, which
                // raises it when a Single load replaces the active scene.
                active = scene;
            }
            building = scene;
            try
            {
                EngineLoop.BuildScene(builders[BuildIndexOf(sceneName)].Value);
            }
            finally
            {
                building = default(Scene);
            }
            EngineLoop.LevelLoadTime = Time.time;
            sceneLoaded?.Invoke(scene, mode);
        }

        private static void Unload(Scene scene)
        {
            foreach (var go in scene.GetRootGameObjects())
            {
                EngineLoop.DestroyNow(go);
            }
            // Removing the last loaded scene is allowed here and leaves no active scene; Unity
            // refuses to unload the last loaded scene.
            loaded.Remove(scene.handle);
            if (active == scene)
            {
                active = loaded.Count > 0 ? new Scene { handle = loaded.Keys.First() } : default(Scene);
            }
            sceneUnloaded?.Invoke(scene);
        }

        internal static void Reset()
        {
            loaded.Clear();
            pending.Clear();
            pendingOperations.Clear();
            active = default(Scene);
            building = default(Scene);
        }
    }
}
