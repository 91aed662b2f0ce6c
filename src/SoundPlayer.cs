using UnityEngine;

/// <summary>
/// Plays an FMOD event on this object. The server has no audio output, so playing a sound here
/// does nothing audible; clients play their own sounds from the events they receive.
/// </summary>
public class SoundPlayer : MonoBehaviour
{
    public void PlaySound(FMOD.GUID guid)
    {
        // Audio is plain on the server: nothing to play.
    }
}
