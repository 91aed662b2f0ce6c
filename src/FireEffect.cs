/*
 * While active, keeps the player in the BURN state. Activate switches to it unless the player is
 * frozen or stunned, and a state-change handler added in Init switches back to BURN after any
 * change except to FREEZE, STUNNED or FALL. Invincible players are not affected.
 */
using UnityEngine;

public class FireEffect : Effect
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

        // The timer starts even when a freeze or stun keeps the BURN state from being set now.
        base.Activate(duration);

        if (!_playerItem.IsState(PlayerState.FREEZE) && !_playerItem.IsState(PlayerState.STUNNED))
        {
            _playerState.ChangeState(PlayerState.BURN);
        }
    }

    public override void StopEffect()
    {
        base.StopEffect();

        // Returns the player to IDLE unless a stun is still running or the player is frozen.
        if (!_playerItem.playerEffectManager.IsStunned() && !_playerItem.IsState(PlayerState.FREEZE))
            _playerState.ChangeState(PlayerState.IDLE);
    }

    #region Callbacks
    void OnStateChange() 
    {
        PlayerState newState = _playerItem.CurrentState();
        if (activate && newState != PlayerState.FREEZE && newState != PlayerState.STUNNED && newState != PlayerState.FALL)
        {
            _playerState.ChangeState(PlayerState.BURN);
        }
    }

    /// <summary>
    /// Removes the handler that Init added.
    /// </summary>
    protected void OnDisable()
    {
        _playerState.GetStateMachine().OnStateChange -= OnStateChange;
    }
    #endregion
}
