using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The preset the game is played with (GameType.modeData): its kind, the ball pool presets by player
/// count, and the balls it allows.
/// </summary>
[CreateAssetMenu(fileName = "GamePresetData", menuName = "DralaLio/Game/GamePresetData")]
public class GamePresetData : ScriptableObject
{
    public GamePreset type = GamePreset.POOL;

    public bool usePoolPresets;

    /// <summary>
    /// Indexed by player count minus two: 2, 3 and 4 players.
    /// </summary>
    public List<PoolPresetData> poolPresets = new List<PoolPresetData>
    {
        new PoolPresetData(),
        new PoolPresetData(),
        new PoolPresetData(),
    };

    /// <summary>
    /// Ball prefabs allowed; a pool is available when its prefab has the same name as one of them.
    /// </summary>
    public List<GameObject> ballAvailable = new List<GameObject>();
}
