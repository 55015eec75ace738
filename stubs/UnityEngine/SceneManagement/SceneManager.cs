// Stand-in for UnityEngine.SceneManagement: scenes are the host's builders, registered by build index and name.
namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// Scenes carry only an index and a name, and a known scene's path is built from its name under
    /// Assets/Scenes, unlike Unity, which takes the path from build settings.
    /// </summary>
    public readonly struct Scene
    {
        public Scene(int buildIndex, string name)
        {
            this.buildIndex = buildIndex;
            this.name = name;
        }

        public int buildIndex { get; }

        public string name { get; }
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() => Engine.ActiveScene;

        public static void LoadScene(int sceneBuildIndex) => Engine.RequestScene(sceneBuildIndex);

        public static void LoadScene(string sceneName) => Engine.RequestScene(Engine.SceneIndex(sceneName));

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => Engine.LoadSceneAsync(sceneBuildIndex);

        public static AsyncOperation LoadSceneAsync(string sceneName) => Engine.LoadSceneAsync(Engine.SceneIndex(sceneName));
    }

    public static class SceneUtility
    {
        public static string GetScenePathByBuildIndex(int buildIndex)
            => Engine.SceneName(buildIndex) is string name ? $"Assets/Scenes/{name}.unity" : string.Empty;
    }
}
