/*
 * Freezes the player while active. Activate sets the freeze property and the FREEZE state, and a
 * state-change handler added in Init pushes any new state except FALL back to FREEZE. A change to
 * IDLE ends the effect, after which the player either goes STUNNED if a stun remains or stands up.
 */
using UnityEngine;

public class FreezeEffect : Effect
{

    public override void Init(PlayerItem player, PlayerEffect type)
    {
        base.Init(player, type);

        _playerState.GetStateMachine().OnStateChange += OnStateChange;
    }

    public override void Activate(float duration)
    {
        if (_playerItem.GetPlayerEffectManager().IsInvincible())
            return;

        base.Activate(duration);
        _playerItem.Property_Freeze.Value = true;
        _playerItem.StateManager.ChangeState(PlayerState.FREEZE);
    }

    public override void StopEffect()
    {
        // base.StopEffect clears activate first, so if the state changes made below raise the
        // handler, it does nothing.
        base.StopEffect();

        _playerItem.Property_Freeze.Value = false;
        if (_playerItem.playerEffectManager.IsStunned())
        {
            _playerItem.StateManager.ChangeState(PlayerState.STUNNED);
        }
        else
        {
            _playerItem.GetPlayerStanding().StandUp();
        }
    }

    #region Callbacks
    protected void OnDisable()
    {
        _playerState.GetStateMachine().OnStateChange -= OnStateChange;
    }

    void OnStateChange() 
    {
        PlayerState newState = _playerItem.CurrentState();
        if (activate)
        {
            if (newState == PlayerState.IDLE)
            {
                StopEffect();
            }
            else if (newState != PlayerState.FALL)
            {
                _playerState.ChangeState(PlayerState.FREEZE);
            }
        }
    }
    #endregion
}
