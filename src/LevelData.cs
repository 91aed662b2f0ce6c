using UnityEngine;

/// <summary>
/// Per-level settings: team sides, tubes, spike ball quotas, goals, the central ball spawn point.
/// </summary>
[CreateAssetMenu(fileName = "LevelData", menuName = "DralaLio/Game/LevelData")]
public class LevelData : ScriptableObject
{
    /// <summary>
    /// The level has one side per team (team spawn points, tubes and holes).
    /// </summary>
    public bool hasSideForTeams;

    /// <summary>
    /// Balls enter through the spawn tubes instead of appearing at spawn points.
    /// </summary>
    public bool shouldUseTube;

    public int minSpikeBallOnField = 0;
    public int maxSpikeBallOnField = 2;

    public int maxActiveGoals = 1;

    public Vector3 ballSpawnPoint;
}
