/*
 * Ends a dash and returns the player to Default. While in Dash, a roll press after the cooldown
 * ends it, and so does speed falling below magnitudeTreshold while the controller is not already
 * standing up. Standing up clears the last ball impact, resets the model rotation and points the
 * controller along its current motion. The state-change handler records when Dash began and
 * handles dashes or get-ups that follow a crash or kick.
 */
using MoreMountains.Tools;
using DralaLio.PlayerComponents;
using UnityEngine;

namespace DralaLio.PlayerComponents
{
    [AddComponentMenu("DralaLio/Player/Abilities/Player Standing")]
    public class PlayerStanding : CharacterAbility
    {
        [Header("Cooldown")]
        [SerializeField] float dashCooldownDuration = 0.1f;

        [SerializeField] float magnitudeTreshold;

        float lastDashTime;

        bool _standupAction;

        public override void Initialization()
        {
            _playerItem.StateManager.GetStateMachine().OnStateChange += OnStateChange;
            base.Initialization();
        }

        protected override void HandleInput()
        {
            _standupAction = thisTickInput.RollDown;
        }

        public override void ProcessAbility()
        {
            if (!_playerItem.IsState(PlayerState.Dash))
            {
                return;
            }
            // The cooldown counts from entering Dash. With 0.1, a press 0.05 s into the dash is
            // ignored and one at 0.1 s stands up.
            if (_standupAction && DashCooldown())
            {
                StandUp();
            }
            else if (_controller.GetCurrentVelocity().magnitude < magnitudeTreshold && !_playerItem.GetPlayerController().IsStandingUp)
            {
                StandUp();
            }
        }

        public void Reset()
        {
            StandUp();
        }

        public void StandUp()
        {
            if (_playerItem.IsState(PlayerState.Standing))
            {
                return;
            }
            OnlyStandUp();
            _playerItem.StateManager.ChangeState(PlayerState.Default);
        }
        void OnlyStandUp()
        {
            _playerItem.BallImpactDetection.ResetLastImpact();
            _playerItem.GetPlayerOrientation().ResetRotationOnStandUp();
            // This keeps the heading of the current motion. Unity returns a zero vector when
            // normalizing a near-zero velocity.
            _controller.CurrentDirection = _controller.GetCurrentVelocity().normalized;
        }
        bool DashCooldown()
        {
            return Time.time - lastDashTime >= dashCooldownDuration;
        }

        void OnStateChange()
        {
            PlayerState currentState = _playerItem.CurrentState();
            PlayerState previousState = _playerItem.PreviousState();

            switch (currentState)
            {
                case PlayerState.Dash:
                    // A Dash entered straight from Crashed or Kick is sent back to Default at
                    // once. lastDashTime is still stamped afterwards.
                    if (previousState == PlayerState.Crashed || previousState == PlayerState.Kick)
                    {
                        StandUp();
                    }
                    lastDashTime = Time.time;
                    break;

                case PlayerState.GettingUp:
                    if (previousState == PlayerState.Crashed || previousState == PlayerState.Kick || previousState == PlayerState.Dash)
                    {
                        // Only the resets run here, because the state is already GettingUp and
                        // must not be changed to Default.
                        OnlyStandUp();
                    }
                    break;
                default:
                    break;
            }
        }
        void OnDestroy()
        {

            _playerItem.StateManager.GetStateMachine().OnStateChange -= OnStateChange;

        }
    }
}
