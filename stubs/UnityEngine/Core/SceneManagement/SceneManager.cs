// Stand-in for UnityEngine.SceneManagement.SceneManager: a plain stand-in, not Unity's code. No scene files: a scene is
// a build index (0 at start) and the roots made while it was active. Loads and unloads complete on the next frame and
// destroy the replaced scenes' objects (not DontDestroyOnLoad ones). Named "Scene <index>" unless SetSceneName names it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        internal const int DontDestroyHandle = -1;
        private static readonly List<(int handle, int buildIndex)> loaded = new List<(int, int)> { (1, 0) };
        private static readonly Dictionary<int, string> names = new Dictionary<int, string>();
        private static readonly List<Action> pending = new List<Action>();
        private static int nextHandle = 2;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        internal static int ActiveHandle { get; private set; } = 1;

        public static int sceneCount => loaded.Count;

        public static Scene GetActiveScene() => new Scene(ActiveHandle);

        public static void SetSceneName(int buildIndex, string name) => names[buildIndex] = name;

        internal static int BuildIndexOf(int handle)
        {
            foreach ((int h, int buildIndex) in loaded)
            {
                if (h == handle)
                {
                    return buildIndex;
                }
            }
            return -1;
        }

        internal static string NameOf(int handle)
        {
            int buildIndex = BuildIndexOf(handle);
            if (buildIndex < 0)
            {
                return handle == DontDestroyHandle ? "DontDestroyOnLoad" : null;
            }
            return names.TryGetValue(buildIndex, out string name) ? name : "Scene " + buildIndex;
        }

        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) => LoadSceneAsync(sceneBuildIndex, mode);

        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => LoadSceneAsync(sceneName, mode);

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            int index = IndexOf(sceneName);
            if (index < 0)
            {
                Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings.");
                return null;
            }
            return LoadSceneAsync(index, mode);
        }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single)
        {
            // Any non-negative index loads, since there is no build list, unlike Unity, which logs
            // an error for an index missing from the build settings.
            if (sceneBuildIndex < 0)
            {
                Debug.LogError($"Scene with build index {sceneBuildIndex} couldn't be loaded.");
                return null;
            }
            AsyncOperation operation = new AsyncOperation();
            pending.Add(() =>
            {
                if (mode == LoadSceneMode.Single)
                {
                    DestroyScenes(loaded.Select(s => s.handle).ToList());
                    loaded.Clear();
                }
                int handle = nextHandle++;
                loaded.Add((handle, sceneBuildIndex));
                if (mode == LoadSceneMode.Single)
                {
                    ActiveHandle = handle;
                }
                try
                {
                    sceneLoaded?.Invoke(new Scene(handle), mode);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
                operation.Complete();
            });
            return operation;
        }

        public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex)
        {
            if (!loaded.Any(s => s.buildIndex == sceneBuildIndex) || loaded.Count < 2)
            {
                Debug.LogError($"Scene with build index {sceneBuildIndex} can't be unloaded: it is not loaded or is the last loaded scene.");
                return null;
            }
            AsyncOperation operation = new AsyncOperation();
            pending.Add(() =>
            {
                (int handle, int buildIndex) scene = loaded.FirstOrDefault(s => s.buildIndex == sceneBuildIndex);
                if (loaded.Remove(scene))
                {
                    DestroyScenes(new List<int> { scene.handle });
                    if (ActiveHandle == scene.handle && loaded.Count > 0)
                    {
                        ActiveHandle = loaded[0].handle;
                    }
                }
                operation.Complete();
            });
            return operation;
        }

        internal static void ProcessPending()
        {
            Action[] work = pending.ToArray();
            pending.Clear();
            foreach (Action action in work)
            {
                action();
            }
        }

        private static int IndexOf(string sceneName)
        {
            foreach (KeyValuePair<int, string> pair in names)
            {
                if (pair.Value == sceneName)
                {
                    return pair.Key;
                }
            }
            return sceneName != null && sceneName.StartsWith("Scene ") && int.TryParse(sceneName.Substring(6), out int index) ? index : -1;
        }

        private static void DestroyScenes(List<int> handles)
        {
            foreach (GameObject root in Object.Live.Values.OfType<GameObject>().Where(g => g.transform.parent == null && handles.Contains(g.SceneHandle)).ToList())
            {
                Object.DestroyNow(root);
            }
        }
    }
}
