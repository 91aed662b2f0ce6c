/*
 * Maps a PlayerEffect value to a new instance of its matching Effect subclass, one fresh object
 * per call.
 */
using DralaLio;

public static class Factory
{
    public static Effect CreateEffect(PlayerEffect effect)
    {
        switch (effect)
        {
            case PlayerEffect.Frozen: return new FreezeEffect();
            case PlayerEffect.Chasser: return new ChasserEffect();
            case PlayerEffect.Fire: return new FireEffect();
            case PlayerEffect.Stun: return new StunEffect();
            case PlayerEffect.Invincible: return new InvincibleEffect();
            // Any other value yields null, so callers must check the result.
            default: return null;
        }
    }
}
