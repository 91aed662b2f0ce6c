using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One game mode: its type, how points are scored and ranked, when it ends, its rules and stages.
/// Modes are shared assets, compared by reference.
/// </summary>
[CreateAssetMenu(fileName = "MultiplayerModeData", menuName = "DralaLio/Game/MultiplayerModeData")]
public class MultiplayerModeData : ScriptableObject
{
    [Header("Mode")]
    public MultiplayerGameMode multiplayerGameMode;
    public GameMode gameMode;
    public MultiplayerType multiplayerType;
    public string[] stagesName = new string[0];

    [Header("Score")]
    public PointSystem pointSystem;
    public ScoringSystem scoringSystem;
    public EndCondition endCondition;
    public int maxScore = 10;
    public int roundMaxScore = 3;
    public bool hasMultipleRounds;
    public bool goalKillCountAsScore;
    public bool ballCountAsScore;
    public bool useGoal;
    public float goalLifespan = 10f;
    public bool useGoldenGoal;
    public bool timeOutTriggerEndOfGame;
    public bool displayTeamScorePanel;

    [Header("Time")]
    /// <summary>
    /// Seconds of play before time is up (TimeOut, the end of the base phase); 0 plays without a
    /// time limit.
    /// </summary>
    public float gameDuration;
    /// <summary>
    /// Seconds of extra time after that, at the end of which GameEndAnnouncementStart is raised.
    /// </summary>
    public float extraTimeDuration;

    [Header("Players")]
    public bool playerCanRespawn;
    public bool playerHasLives;
    public int playerMaxLives = 3;
    public float respawnDelay = 2f;
    public float invincibleDuration = 2f;
    public bool aimAssistOnlyOnTeamHole;

    [Header("Balls")]
    public bool usePoolPresets;

    [Header("Rules")]
    public List<ScriptableObject> specialRules = new List<ScriptableObject>();
    public List<ScriptableObject> playerActionEvents = new List<ScriptableObject>();

    [Header("Tie breaker")]
    public bool sameModeForTieBreaker;
    public MultiplayerModeData TieBreakerMode;

    public bool CompareMultiplayerType(MultiplayerType type)
    {
        return multiplayerType == type;
    }

    public bool ComparePointSytem(PointSystem system)
    {
        return pointSystem == system;
    }

    public bool CompareScoringSytem(ScoringSystem system)
    {
        return scoringSystem == system;
    }

    /// <summary>
    /// True when the condition is one of this mode's end conditions.
    /// </summary>
    public bool EndConditionHas(EndCondition condition)
    {
        return (endCondition & condition) == condition && condition != 0;
    }

    /// <summary>
    /// One of the mode's stages at random, null when it has none.
    /// </summary>
    public string GetRandomSceneName()
    {
        if (stagesName == null || stagesName.Length == 0)
            return null;
        return stagesName[Random.Range(0, stagesName.Length)];
    }
}
