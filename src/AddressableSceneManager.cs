using System.IO;
using UnityEngine.SceneManagement;

/// <summary>
/// Loads match scenes and the podium. A scene is named by the file name of its asset path.
/// </summary>
public class AddressableSceneManager : SingletonMB<AddressableSceneManager>
{
    public const string PodiumSceneName = "Podium";

    /// <summary>
    /// Loads the scene at scenePath, e.g. "Assets/Scenes/Finished/Multiplayer/Ffa.unity" loads "Ffa",
    /// added to the open scenes or replacing them. Scenes load complete, so they always activate.
    /// </summary>
    public void LoadAddressableLevel(string scenePath, bool activateOnLoad, bool additive)
    {
        SceneManager.LoadScene(Path.GetFileNameWithoutExtension(scenePath), additive ? LoadSceneMode.Additive : LoadSceneMode.Single);
    }

    public void LoadPodium()
    {
        SceneManager.LoadScene(PodiumSceneName);
    }
}
