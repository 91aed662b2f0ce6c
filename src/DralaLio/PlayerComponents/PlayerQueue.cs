/*
 * Charge-and-release launch ability for the player. A roll press in the Default state switches the
 * player to Queue, and the state-change callback then stops the player and seeds the aim. Each
 * tick in Queue adds charge and steers the aim through the spring module toward the stick input. A
 * roll release launches the player along the aim, with force scaled by charge, and switches to
 * Dash. Initialization must run so the state-change handler is attached, and OnDestroy detaches
 * it.
 */
using MoreMountains.Tools;
using DralaLio.PlayerComponents;
using UnityEngine;

namespace DralaLio.PlayerComponents
{
    [AddComponentMenu("DralaLio/Player/Abilities/Player Queue")]
    public class PlayerQueue : CharacterAbility
    {
        public float minForce;
        public float maxForce;

        public float tapToDashMaxTime;
        public float dashDistance;
        public AnimationCurve dashCurve;

        public float maxChargeTime;
        float currentChargeTime;
        float currentCharge;

        Vector2 aimDirection;
        public float maxAimRotSpeed;
        public float aimSpringK;
        public float aimSpringDampingCoef;

        SpringAimModule aimModule;

        Vector2 _movement;
        bool _chargeActionStart = false;
        bool _chargeActionStop = false;

        public override void Initialization()
        {
            // The spring module is built once from the inspector values, so later edits to the
            // spring fields do not reach it.
            aimModule = new SpringAimModule(aimSpringK, aimSpringDampingCoef, maxAimRotSpeed);
            _playerItem.StateManager.GetStateMachine().OnStateChange += OnStateChange;
            base.Initialization();
        }

        protected override void HandleInput()
        {
            if (!AbilityPermitted)
            {
                return;
            }

            // Input is latched here and consumed in ProcessAbility on the same tick.
            _movement = thisTickInput.Move;
            _chargeActionStart = thisTickInput.RollDown;
            _chargeActionStop = thisTickInput.RollUp;
        }

        public override void ProcessAbility()
        {
            if (!AbilityPermitted)
            {
                return;
            }

            // The Queue check below follows this switch, so the press tick is already the first
            // charging tick.
            if (_chargeActionStart && _playerItem.IsState(PlayerState.Default))
            {
                _playerItem.StateManager.ChangeState(PlayerState.Queue);
            }

            if (IsChargingShot())
            {
                if (_chargeActionStop)
                {
                    Release();
                }
                else
                {
                    Charge();
                    UpdateAimDirection();
                }
            }
        }

        void UpdateAimDirection()
        {
            aimDirection = aimModule.UpdateAim(_movement);
        }

        public void Reset()
        {
            InteruptShot();
        }

        private bool IsChargingShot()
        {
            return _playerItem.IsState(PlayerState.Queue);
        }

        /// <summary>
        /// Charge is reset only while the state is still Queue; otherwise the values stay as they
        /// are until StartCharging zeroes them on the next entry.
        /// </summary>
        void InteruptShot()
        {
            if (!IsChargingShot())
            {
                return;
            }
            currentCharge = 0;
            currentChargeTime = 0;
        }

        void Shoot()
        {
            Vector3 direction = new Vector3(aimDirection.x, 0, aimDirection.y);
            // Mathf.Lerp clamps the charge to 0..1. For example, minForce 4, maxForce 20 and
            // charge 0.25 give 8. Only a full charge reaches maxForce and the Epic tier. Smaller
            // shots become Charged when the velocity length reaches the game's regular minimum
            // velocity; otherwise the speed state is left alone.
            float shootingForce = Mathf.Lerp(minForce, maxForce, currentCharge);
            Vector3 velocity = direction * shootingForce;
            _controller.SetTheoreticalVelocity(velocity);
            _playerItem.StateManager.ChangeState(PlayerState.Dash);

            if (shootingForce >= maxForce)
            {
                _playerItem.BallSpeedState.UpgradeSpeedStateTo(SpeedState.Epic);
            }
            else if (velocity.magnitude >= SingletonMB<GameType>.Instance.gamePhysicData.regularMinimumVelocity)
            {
                _playerItem.BallSpeedState.UpgradeSpeedStateTo(SpeedState.Charged);
            }
        }

        void Charge()
        {
            if (currentCharge >= 1)
            {
                return;
            }
            currentChargeTime += TimeData.TickRate;
            // Charge is elapsed time over maxChargeTime. With maxChargeTime 2 and a step of 0.05,
            // 20 ticks give 0.5 and 40 ticks reach 1, where it is clamped and later ticks return
            // early. A maxChargeTime of 0 gives infinity, which the clamp turns into 1.
            currentCharge = currentChargeTime / maxChargeTime;
            if (currentCharge >= 1)
            {
                currentCharge = 1;
            }
        }

        void StartCharging()
        {
            _playerItem.GetPlayerController().SetTheoreticalVelocity(Vector3.zero);
            // With no stick input, the aim starts along the model's facing, found by rotating the
            // up vector by the negated model yaw.
            Vector2 baseDirection = _movement != Vector2.zero ? _movement : Vector2.up.MMRotate(-_playerItem.GetPlayerOrientation().ModelAngles.y);

            aimModule.BeginNewAim(baseDirection);
            // A release on the tick the charge starts shoots along this starting aim.
            aimDirection = baseDirection.normalized;

            currentChargeTime = 0;
            currentCharge = 0;
        }

        void Release()
        {
            // Training mode also registers the roll with the tutorial. The modifier callback runs
            // after Shoot, so it sees the player already in Dash.
            if (LevelManagerServer.Instance.GameModeData.multiplayerGameMode == MultiplayerGameMode.TRAINING) SingletonMB<TutorialManager>.Instance.AddRollPlayer(_playerItem);//server only
            Shoot();
            _playerItem.GetPlayerModifierManager().InvokeOnQueuRelease(_playerItem);
        }

        void OnStateChange()
        {
            PlayerState currentState = _playerItem.StateManager.GetStateMachine().CurrentState;
            PlayerState previousState = _playerItem.StateManager.GetStateMachine().PreviousState;

            switch (currentState)
            {
                default:
                    break;

                case PlayerState.Default:
                    InteruptShot();
                    break;
                case PlayerState.Reposition:
                    InteruptShot();
                    break;
                case PlayerState.Crashed:
                    InteruptShot();
                    break;
                case PlayerState.Dash:
                    InteruptShot();
                    break;
                case PlayerState.Kick:
                    InteruptShot();
                    break;

                case PlayerState.GettingUp:
                    InteruptShot();
                    break;

                case PlayerState.Stun:
                    InteruptShot();
                    break;

                case PlayerState.Queue:
                    StartCharging();
                    break;
            }
        }
        void OnDestroy()
        {

            _playerItem.StateManager.GetStateMachine().OnStateChange -= OnStateChange;

        }
    }
}
