using UnityEngine.SceneManagement;

/// <summary>
/// Loads a scene by name, replacing the current one.
/// </summary>
public static class LoadingSceneManager
{
    public static void LoadScene(string sceneName)
    {
        SceneManager.LoadScene(sceneName);
    }
}
