// Stand-in for the Unity engine: UnityEngine.SceneManagement. Scenes are built in code by the host
// (Engine.LoadScene); LoadScene here unloads the current one and builds the named one at the next frame.
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; }
        public int buildIndex { get; }
        internal Scene(string name, int buildIndex) { this.name = name; this.buildIndex = buildIndex; }
        public bool IsValid() => buildIndex >= 0;
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() => Engine._activeScene;

        public static void LoadScene(string sceneName)
        {
            if (Engine.SceneExists(sceneName)) Engine._pendingScene = sceneName;
            else Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings.");
        }

        public static void LoadScene(int sceneBuildIndex)
        {
            string name = Engine.SceneName(sceneBuildIndex);
            if (name != null) Engine._pendingScene = name;
            else Debug.LogError("Cannot load scene: Invalid scene index " + sceneBuildIndex + ".");
        }
    }
}
