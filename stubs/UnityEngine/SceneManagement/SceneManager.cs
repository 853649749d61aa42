// Stand-in for Unity's UnityEngine.SceneManagement.SceneManager: there is one scene, the one the host built.
namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static Scene GetSceneByBuildIndex(int buildIndex) { return new Scene(); }
    }
}
