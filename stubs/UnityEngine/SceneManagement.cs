// Stand-in for the Unity engine: UnityEngine.SceneManagement. Scenes are built in code by the host
// (Engine.LoadScene); LoadScene here unloads the current one and builds the named one at the next frame.
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; }
        internal Scene(string name) { this.name = name; }
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() => Engine._activeScene;

        public static void LoadScene(string sceneName)
        {
            if (Engine.SceneExists(sceneName)) Engine._pendingScene = sceneName;
            else Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings.");
        }
    }
}
