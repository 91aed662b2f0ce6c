using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game being played: the current mode and the data every system reads (general settings,
/// physics, the preset), whether modes are drawn by vote, and the modes still left to draw.
/// </summary>
public class GameType : SingletonMB<GameType>
{
    public MultiplayerModeData gameModeData;

    /// <summary>
    /// The mode the match was played in before a tie-breaker switched gameModeData.
    /// </summary>
    public MultiplayerModeData originalGameModeData;

    public GameGeneralData gameGeneralData;
    public GamePhysicData gamePhysicData;
    public GamePresetData modeData;

    public BotLevel botLevel;

    /// <summary>
    /// True when the next mode is chosen by a vote among random options.
    /// </summary>
    public bool isRandom;

    /// <summary>
    /// Modes that can still be offered in a vote; a voted mode is removed. Refilled from the
    /// inventory when fewer than a vote's three are left.
    /// </summary>
    public List<MultiplayerModeData> currentPool = new List<MultiplayerModeData>();

    public bool showGameModeDescription;

    /// <summary>
    /// Makes data the current mode. Outside a tie-breaker it is also the original mode.
    /// </summary>
    public void SetMutliplayerGameModeData(MultiplayerModeData data)
    {
        gameModeData = data;

        GameManager gameManager = SingletonMB<GameManager>.Instance;
        if (gameManager == null || !gameManager.isTieBreaker)
        {
            originalGameModeData = data;
        }
    }

    /// <summary>
    /// Up to three different modes drawn at random from currentPool; fewer only when the inventory
    /// holds fewer.
    /// </summary>
    public List<MultiplayerModeData> GetNextVoteOptions()
    {
        if (currentPool.Count < 3)
        {
            foreach (MultiplayerModeData mode in GameModeInventory.Instance.MultiplayerModes)
            {
                if (!currentPool.Contains(mode))
                    currentPool.Add(mode);
            }
        }

        List<MultiplayerModeData> candidates = new List<MultiplayerModeData>(currentPool);
        List<MultiplayerModeData> options = new List<MultiplayerModeData>();
        while (options.Count < 3 && candidates.Count > 0)
        {
            int index = Random.Range(0, candidates.Count);
            options.Add(candidates[index]);
            candidates.RemoveAt(index);
        }
        return options;
    }

    /// <summary>
    /// A scene for the mode: one of its stages at random.
    /// </summary>
    public string GetSceneName(MultiplayerModeData mode)
    {
        return mode.GetRandomSceneName();
    }
}
