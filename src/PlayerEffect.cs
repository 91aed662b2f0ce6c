/// <summary>
/// Timed effects a player can carry. PlayerEffectManager packs the active ones into one byte, one
/// bit per value, so every value stays at 7 or below.
/// </summary>
public enum PlayerEffect
{
    // Factory builds the StunEffect for Stun; PlayerEffectManager adds and queries Stunned.
    Stun = 0,
    Stunned = Stun,
    Invincible = 1,
    Frozen = 2,
    Fire = 3,
    Chasser = 4
}
