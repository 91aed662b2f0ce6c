/*
 * Activates only if not already active and the player is not invincible, so a repeat activation
 * never extends a running one.
 */
using UnityEngine;

public class ChasserEffect : Effect
{

    public override void Activate(float duration)
    {
        if (activate)
            return;

        if (_playerItem.GetPlayerEffectManager().IsInvincible())
            return;

        base.Activate(duration);
    }

    public override void StopEffect()
    {
        base.StopEffect();
    }
}
