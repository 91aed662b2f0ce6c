using UnityEngine;

/// <summary>
/// Marks where a ball is placed when the game starts: of the given type, or from any available pool.
/// </summary>
public class PreSpawnedBall : MonoBehaviour
{
    public bool isRandomBall;
    public PreSpawnBallType type;
}
