/// <summary>
/// Speed tier of a ball or player. The tiers Neutral to Unstoppable are also priorities: the code
/// casts them to and from int (0 to 4) and indexes tables by them, so they keep those values.
/// Names written elsewhere for a tier are aliases of it.
/// </summary>
public enum SpeedState
{
    // At rest. ComponentManager.Reset sets IDLE and PlayerKick reads Idle for a ball at rest; the
    // bots' checks for a roll that has come to a stop read FfaAI Still, FootballAI SLOW, IdolAI
    // and JinxAI Slow, PoolAI Stop, TennisAI Frozen; SpikeBall retracts after Slow.
    Neutral = 0,
    IDLE = Neutral,
    Idle = Neutral,
    Still = Neutral,
    SLOW = Neutral,
    Slow = Neutral,
    Stop = Neutral,
    Frozen = Neutral,

    // PlayerQueue upgrades a launch that clears the regular minimum velocity to Charged and a
    // full charge to Epic; BallSpeedState.UpgradeSpeedStateTo only knows the tiers.
    Regular = 1,
    Charged = Regular,

    High = 2,
    Epic = High,

    Devestating = 3,
    Unstoppable = 4,

    Kick,
    Stun,
    FadeOut
}
