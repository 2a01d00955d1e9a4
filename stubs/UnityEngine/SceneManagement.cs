// Stand-in for UnityEngine.SceneManagement: scenes by name or build index, loaded by the
// builders that the host (start/) registers in UnityStandIn.Engine.Scenes.
using System;
using System.Linq;
using UnityStandIn;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal readonly int handleValue;

        internal Scene(int handle)
        {
            handleValue = handle;
        }

        public int handle { get { return handleValue; } }
        public string name { get { return Engine.SceneName(handleValue); } }
        public int buildIndex { get { return name == null ? -1 : Engine.BuildIndex(name); } }
        /// <summary>
        /// The path is built from the scene name under one fixed folder, whereas Unity gives the
        /// scene asset's real path, which may lie in any folder.
        /// </summary>
        public string path { get { return name == null ? null : "Assets/Scenes/" + name + ".unity"; } }

        public bool IsValid()
        {
            return name != null;
        }

        public static bool operator ==(Scene a, Scene b) { return a.handleValue == b.handleValue; }
        public static bool operator !=(Scene a, Scene b) { return a.handleValue != b.handleValue; }
        public override bool Equals(object other) { return other is Scene s && s.handleValue == handleValue; }
        public override int GetHashCode() { return handleValue; }
    }

    public static class SceneUtility
    {
        // The build index of a scene in the build settings, by path or name; -1 if absent.
        public static int GetBuildIndexByScenePath(string scenePath)
        {
            // Only the file name is compared, so the folder part of the given path plays no part,
            // unlike Unity, which matches the path.
            string name = System.IO.Path.GetFileNameWithoutExtension(scenePath);
            return Engine.Scenes.FindIndex(s => s.Key == name);
        }
    }

    public static class SceneManager
    {
        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;
        public static event Action<Scene, Scene> activeSceneChanged;

        public static int sceneCount { get { return Engine.LoadedHandles().Count(); } }

        internal static void ClearEvents()
        {
            sceneLoaded = null;
            sceneUnloaded = null;
            activeSceneChanged = null;
        }

        internal static void RaiseLoaded(Scene s, LoadSceneMode mode) { sceneLoaded?.Invoke(s, mode); }
        internal static void RaiseUnloaded(Scene s) { sceneUnloaded?.Invoke(s); }
        internal static void RaiseActiveChanged(Scene a, Scene b) { activeSceneChanged?.Invoke(a, b); }

        public static Scene GetActiveScene()
        {
            return new Scene(Engine.ActiveSceneHandle);
        }

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.IsValid())
                return false;
            Engine.ActiveSceneHandle = scene.handle;
            return true;
        }

        public static Scene GetSceneByName(string name)
        {
            foreach (int h in Engine.LoadedHandles())
                if (Engine.SceneName(h) == name)
                    return new Scene(h);
            return new Scene(0);
        }

        public static Scene GetSceneByBuildIndex(int index)
        {
            return index >= 0 && index < Engine.Scenes.Count ? GetSceneByName(Engine.Scenes[index].Key) : new Scene(0);
        }

        static int Index(string name)
        {
            int i = Engine.BuildIndex(name);
            if (i < 0)
                Debug.LogError($"Scene '{name}' couldn't be loaded because it has not been added to the build settings");
            return i;
        }

        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            int i = Index(sceneName);
            if (i >= 0)
                Engine.QueueLoad(i, mode, null);
        }

        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single)
        {
            Engine.QueueLoad(sceneBuildIndex, mode, null);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            int i = Index(sceneName);
            if (i < 0)
                return null;
            return LoadSceneAsync(i, mode);
        }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single)
        {
            var op = new AsyncOperation();
            Engine.QueueLoad(sceneBuildIndex, mode, op);
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            return UnloadSceneAsync(GetSceneByName(sceneName));
        }

        public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex)
        {
            return UnloadSceneAsync(GetSceneByBuildIndex(sceneBuildIndex));
        }

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            // The scene is unloaded at once and the operation comes back already complete, whereas
            // Unity unloads over later frames.
            var op = new AsyncOperation();
            if (scene.IsValid())
                Engine.UnloadNow(scene.handle);
            op.Complete();
            return op;
        }

    }
}
