// Stand-in for the Unity engine: UnityEngine.SceneManagement (scenes are builders registered with
// EngineHost.RegisterScene; a load runs at the start of the next frame).

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        readonly string sceneName;
        internal Scene(string name) { sceneName = name; }
        public string name => sceneName ?? "";
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() => new Scene(Engine.activeScene);

        /// <summary>At the start of the next frame: every root object not kept with DontDestroyOnLoad is destroyed,
        /// the scene's builder runs, then the operation is done.</summary>
        public static AsyncOperation LoadSceneAsync(string sceneName)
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
    }
}
