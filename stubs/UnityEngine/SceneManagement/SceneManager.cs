// Stand-in for Unity's UnityEngine.SceneManagement.SceneManager: there is one scene, the one the host built; no
// other scene is ever loaded, so unloading one has nothing to do and is done at once.
namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static Scene GetSceneByBuildIndex(int buildIndex) { return new Scene(); }
        public static AsyncOperation UnloadSceneAsync(string sceneName) { return new AsyncOperation { isDone = true }; }
    }
}
