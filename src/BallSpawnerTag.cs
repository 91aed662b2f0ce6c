/*
 * Tracks whether a ball may still be removed by its spawn tube. Initialize sets the flag, and any
 * contact with a wall, ball or player, entering or ongoing, clears it, as does Reset.
 */
using UnityEngine;

public class BallSpawnerTag : MonoBehaviour
{
    public bool shouldBeDespawnByTube;

    public void UpdateshouldBeDespawnByTube(bool value) 
    {
        shouldBeDespawnByTube = value;
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (collision.gameObject.CompareTag("Wall") || collision.gameObject.CompareTag("Ball") || collision.gameObject.CompareTag("Player")) 
        {
            UpdateshouldBeDespawnByTube(false);
        }
    }

    public void Initialize() 
    {
        shouldBeDespawnByTube = true;
    }

    private void OnCollisionStay(Collision collision)
    {
        if (collision.gameObject.CompareTag("Wall") || collision.gameObject.CompareTag("Ball") || collision.gameObject.CompareTag("Player")) 
        {
            UpdateshouldBeDespawnByTube(false);
        }
    }

    /// <summary>
    /// Unity also calls a parameterless Reset in the editor when the component is added or reset.
    /// </summary>
    public void Reset() 
    {
        shouldBeDespawnByTube = false;
    }
}
