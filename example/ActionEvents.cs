using DralaLio.ActionEvent;
using UnityEngine;

/// <summary>
/// The highlight detectors' assets, with the tuning values their inspectors would hold. A mode
/// lists the ones that fit its play in MultiplayerModeData.playerActionEvents; the scene's
/// PlayerActionsManager runs them on every action a player records.
/// </summary>
public static class ActionEvents
{
    /// <summary>
    /// Every highlight of kills into holes, for the modes that detect them all.
    /// </summary>
    public static void AddAll(MultiplayerModeData mode)
    {
        mode.playerActionEvents.Add(KillStreak());
        mode.playerActionEvents.Add(LongShot());
        mode.playerActionEvents.Add(Rebound());
        mode.playerActionEvents.Add(Revenge());
    }

    /// <summary>
    /// Double kill: a second kill within 10 s of the first; triple kill: a third within 15 s of
    /// the first. The killer's own death ends the streak.
    /// </summary>
    public static KillStreakEventData KillStreak()
    {
        KillStreakEventData data = ScriptableObject.CreateInstance<KillStreakEventData>();
        data.name = "KillStreakEventData";
        data.eventLifeSpan = 10f;
        data.thirdKillSpan = 15f;
        return data;
    }

    /// <summary>
    /// Long shot: a kill whose victim went 8 m or more from the killer's hit to the hole, summed
    /// over the bounces between.
    /// </summary>
    public static LongShotEventData LongShot()
    {
        LongShotEventData data = ScriptableObject.CreateInstance<LongShotEventData>();
        data.name = "LongShotEventData";
        data.minDistForLongShot = 8f;
        return data;
    }

    /// <summary>
    /// Rebound: a kill (basket) or a goal (ace) that hit a wall on the way and went on 3 m or
    /// more from the first wall hit to the hole.
    /// </summary>
    public static ReboundEventData Rebound()
    {
        ReboundEventData data = ScriptableObject.CreateInstance<ReboundEventData>();
        data.name = "ReboundEventData";
        data.minDistanceForRebound = 3f;
        return data;
    }

    /// <summary>
    /// Revenge: killing the player who killed you last, within 15 s of that death.
    /// </summary>
    public static RevengeEventData Revenge()
    {
        RevengeEventData data = ScriptableObject.CreateInstance<RevengeEventData>();
        data.name = "RevengeEventData";
        data.eventLifeSpan = 15f;
        return data;
    }
}
