/*
 * Stuns a player who is not invincible, switching to STUNNED unless frozen. On stop, it lets the
 * player stand and move again unless frozen or falling.
 */
using UnityEngine;

public class StunEffect : Effect
{
    public override void Activate(float duration)
    {
        if (_playerItem.GetPlayerEffectManager().IsInvincible())
            return;

        if (_playerState.GetStateMachine().CurrentState != PlayerState.FREEZE)
        {
            _playerState.ChangeState(PlayerState.STUNNED);
        }

        // Only a longer stun replaces the remaining time: with 1.5 s left, a 1 s stun keeps 1.5
        // and a 2 s stun sets 2.
        if (_duration < duration)
            base.Activate(duration);
    }

    public override void StopEffect()
    {
        base.StopEffect();

        if (_playerState.GetStateMachine().CurrentState != PlayerState.FREEZE && _playerState.GetStateMachine().CurrentState != PlayerState.FALL)
        {
            _playerItem.GetPlayerStanding().StandUp();
            _playerItem.ActivateMovement();
        }
    }
}
