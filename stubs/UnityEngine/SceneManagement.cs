// Stand-in for Unity's scene management (UnityEngine.SceneManagement): scenes are names with a builder that
// the host registers (Engine.RegisterScene); loading runs the builder as Unity would load the scene file.
namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    public struct Scene
    {
        internal Engine.SceneData _data;

        public string name => _data?.Name;
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() => new Scene { _data = Engine._activeScene };

        public static Scene GetSceneByName(string name) => new Scene { _data = Engine._scenes.Find(s => s.Name == name && s.Loaded) };

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);

        public static void LoadScene(string sceneName, LoadSceneMode mode) => Engine.LoadScene(Engine.FindScene(sceneName), mode);

        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) =>
            Engine.LoadScene(sceneBuildIndex >= 0 && sceneBuildIndex < Engine._scenes.Count ? Engine._scenes[sceneBuildIndex] : null, mode);

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) => Engine.LoadScene(Engine.FindScene(sceneName), mode);

        public static AsyncOperation UnloadSceneAsync(string sceneName) => Engine.UnloadScene(Engine.FindScene(sceneName));

        public static void MoveGameObjectToScene(GameObject go, Scene scene) => Engine.MoveToScene(go, scene._data);
    }
}
