// Stand-in for the Unity engine: UnityEngine.SceneManagement (scenes are builders registered with
// EngineHost.RegisterScene; a load runs at the start of the next frame).
using UnityEngine;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene
    {
        readonly string sceneName;
        internal Scene(string name) { sceneName = name; }
        public string name => sceneName ?? "";
        public bool isLoaded => !string.IsNullOrEmpty(sceneName);
        public bool IsValid() => isLoaded;
        public override string ToString() => name;
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() => new Scene(Engine.activeScene);
        public static int sceneCount => 1;

        /// <summary>At the start of the next frame: every root object not kept with DontDestroyOnLoad is destroyed,
        /// the scene's builder runs, then the operation is done.</summary>
        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            if (sceneName == null || !Engine.scenes.ContainsKey(sceneName))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings.");
                return null;
            }
            var op = new AsyncOperation();
            Engine.sceneQueue.Enqueue((sceneName, op));
            return op;
        }
        public static void LoadScene(string sceneName) => LoadSceneAsync(sceneName);
        public static void LoadScene(string sceneName, LoadSceneMode mode) => LoadSceneAsync(sceneName, mode);
    }
}
