using UnityEngine;
using UnityEngine.SceneManagement;

// Sits in the main scene and holds the loading screen's scene, loaded on top of it while the game starts;
// UIManager unloads it once the first page is ready.
public class AdditiveSceneLoader : MonoBehaviour
{
    [SerializeField]
    private string sceneName;

    /// <summary>
    /// The unload is asynchronous, so the scene's objects remain until it completes.
    /// </summary>
    public void UnloadScene()
    {
        SceneManager.UnloadSceneAsync(sceneName);
    }
}
