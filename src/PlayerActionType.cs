/// <summary>
/// What a recorded player action was (PlayerActionsData.AddAction). The recorders write Goal,
/// Kill, Death and Teammate; the highlight evaluators wait for the same actions under their own
/// names, which are aliases of them.
/// </summary>
public enum PlayerActionType
{
    // A goal scored (PlayerItem.PlayerAddScore): AssistEventData waits for Score,
    // ReboundEventData for ACE.
    Goal,
    Score = Goal,
    ACE = Goal,

    // A player killed, recorded with the victim (PlayerItem.PlayerAddScore): KillStreakEventData
    // and LongShotEventData wait for Attack, ReboundEventData and RevengeEventData for BASKET;
    // PlayerActions keeps the victim for Grinder.
    Kill,
    Attack = Kill,
    BASKET = Kill,
    Grinder = Kill,

    // This player died, recorded with the killer (PlayerItem.Die): RevengeEventData looks back
    // for RIDE and ReboundEventData skips it; PlayerActions keeps the killer for Touch.
    Death,
    RIDE = Death,
    Touch = Death,

    // The ball taken over from an opponent (ImpactHistory.Initialise): SaveEventData waits for
    // SPIKE.
    Teammate,
    SPIKE = Teammate
}
