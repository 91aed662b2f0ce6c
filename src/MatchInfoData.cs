using System.Collections.Generic;

/// <summary>
/// The setup of the match being played: how the scene was loaded, its scene and mode, its players.
/// </summary>
public class MatchInfoData
{
    public LoadingSceneMode LoadingSceneMode = LoadingSceneMode.normal;

    public string SceneName { get; set; }

    /// <summary>
    /// Index of the mode in GameModeInventory.MultiplayerModes.
    /// </summary>
    public int ModeId { get; set; }

    public List<PlayerMatchInfo> PlayersInfos = new List<PlayerMatchInfo>();
}
