/*
 * Turns each tick's move input into a velocity for the character controller and keeps a walking,
 * idle and falling state machine in step with the controller. HandleInput fills the horizontal and
 * vertical axes from the tick input or, in the Queue state, from a direction that sweeps back and
 * forth around the last input. ProcessAbility then runs HandleMovement, which updates the state
 * and calls SetMovement to smooth, scale and clamp those axes. PreInitialization must run before
 * Initialization, since the state machine it creates is used there. A subscription made in
 * Initialization resets the sweep whenever the player enters Queue, and OnDestroy removes it.
 */
using MoreMountains.Tools;
using UnityEngine;

namespace DralaLio.PlayerComponents
{
    /// <summary>
    /// This ability handles horizontal movement, acceleration and deceleration
    /// </summary>
    [AddComponentMenu("DralaLio/Player/Abilities/Player Movement")]
    public class PlayerMovement : CharacterAbility
    {

        /// <summary>
        /// Base speed, set to WalkSpeed in Initialization; it also caps the length of the final
        /// movement vector.
        /// </summary>
        public float MovementSpeed { get; set; }
        /// <summary>
        /// Scales MovementSpeed in SetMovement and starts at 1. The cap uses MovementSpeed alone,
        /// so a multiplier above 1 does not lift the speed past it: with MovementSpeed 6 and
        /// multiplier 1.5, full input gives 9, which is clamped to 6.
        /// </summary>
        public float MovementSpeedMultiplier { get; set; }

        [Header("Events")]
        [MMInformation("Here you can define whether or not you want to have that character trigger events when changing state. See the MMTools' State Machine doc for more info.", MMInformationAttribute.InformationType.Info, false)]
        /// If this is true, the Character's state machine will emit events when entering/exiting a state
        [Tooltip("If this is true, the Character's state machine will emit events when entering/exiting a state")]
        public bool SendStateChangeEvents = true;

        [Header("Settings")]
        /// whether or not movement input is authorized at that time
        [Tooltip("whether or not movement input is authorized at that time")]
        public bool InputAuthorized = true;

        [Header("Speed")]
        /// the speed of the character when it's walking 
        [Tooltip("the speed of the character when it's walking")]
        public float WalkSpeed = 6f;

        /// whether or not this component should set the controller's movement
        [Tooltip("whether or not this component should set the controller's movement")]
        public bool ShouldSetMovement = true;

        /// the speed threshold after which the character is not considered idle anymore
        [Tooltip("the speed threshold after which the character is not considered idle anymore")]
        public float IdleThreshold = 0.05f;

        /// whether or not input should be analog
        [Tooltip("whether or not input should be analog")]
        public bool AnalogInput;

        [Header("Acceleration")]
        /// the acceleration to apply to the current speed / 0f : no acceleration, instant full speed
        [Tooltip("the acceleration to apply to the current speed / 0f : no acceleration, instant full speed")]
        public float Acceleration = 10f;

        /// the deceleration to apply to the current speed / 0f : no deceleration, instant stop
        [Tooltip("the deceleration to apply to the current speed / 0f : no deceleration, instant stop")]
        public float Deceleration = 10f;

        /// whether or not to interpolate movement speed
        [Tooltip("whether or not to interpolate movement speed")]
        public bool InterpolateMovementSpeed;

        /// <summary>
        /// Created in PreInitialization with the SendStateChangeEvents setting.
        /// </summary>
        public MMStateMachine<CharacterStates.MovementStates> MovementState;

        private Vector2 _currentInput = Vector2.zero;
        /// <summary>
        /// Smoothed input carried between ticks; while input is held and smoothing is on, its
        /// length is capped at _acceleration.
        /// </summary>
        private Vector2 _lerpedInput = Vector2.zero;

        /// <summary>
        /// Last non-zero move input, used as the base of the Queue sweep.
        /// </summary>
        private Vector2 _lastInput = Vector2.zero;

        private float _movementSpeed;
        private Vector3 _movementVector;
        private Vector2 _normalizedInput;
        /// <summary>
        /// Smoothing factor between 0 and 1. It moves toward 1 while input is held and toward 0
        /// when there is none, and it is pinned to 1 when Acceleration or Deceleration is 0.
        /// </summary>
        private float _acceleration;

        [Header("Random Direction parameters")]
        public Vector2 randomDirection;
        public float minRangeAngle;
        public float maxRangeAngle;
        public float rotationSpeed; 
        /// <summary>
        /// Current sweep offset applied to the base direction; reset to 0 on entering Queue.
        /// </summary>
        private float currentRangeAngle;
        private Vector2 randomInput;
        /// <summary>
        /// Limit of the current sweep, drawn between minRangeAngle and maxRangeAngle each time the
        /// sweep turns back.
        /// </summary>
        private float iterationRangeAngle;

        private float _horizontalMovement;
        private float _verticalMovement;

        public override void PreInitialization(PlayerItem playerItem)
        {
            base.PreInitialization(playerItem);

            MovementState = new MMStateMachine<CharacterStates.MovementStates>(this.gameObject, SendStateChangeEvents);
        }

        public override void Initialization()
        {
            MovementSpeed = WalkSpeed;
            // we set our initial state
            MovementState.ChangeState(CharacterStates.MovementStates.Idle);
            MovementSpeedMultiplier = 1.0f;

            _playerItem.StateManager.GetStateMachine().OnStateChange += OnStateChange;

            base.Initialization();
        }

        protected override void HandleInput()
        {
            if (!InputAuthorized)
            {
                return;
            }


            // While queued, the player's own input only sets the base direction that
            // GetRandomDirection sweeps around.
            if (_playerItem.IsState(PlayerState.Queue))
            {
                randomDirection = GetRandomDirection();
                _horizontalMovement = randomDirection.x;
                _verticalMovement = randomDirection.y;
            }
            else
            {
                _horizontalMovement = thisTickInput.MoveX;
                _verticalMovement = thisTickInput.MoveY;
            }
        }
        
        /// <summary>
        /// Each call moves the offset by TickRate times rotationSpeed until it would pass the
        /// limit. With a step of 9 and a limit of 30, the offset goes 9, 18, 27, and at the next
        /// step (36) the sweep turns and runs 18, 9, 0 and so on.
        /// </summary>
        private Vector2 GetRandomDirection()
        {
            var currentSpeed = TimeData.TickRate * rotationSpeed;

            // When the next step would pass the limit, the offset stays put for this tick, the
            // rotation direction reverses and a new limit is drawn.
            if (Mathf.Abs(currentRangeAngle + currentSpeed) > iterationRangeAngle)
            {
                currentSpeed = iterationRangeAngle - Mathf.Abs(currentRangeAngle);
                currentSpeed *= Mathf.Sign(rotationSpeed);

                rotationSpeed *= -1;
                iterationRangeAngle = UnityEngine.Random.Range(minRangeAngle, maxRangeAngle);
            }
            else
            {
                currentRangeAngle += currentSpeed;
            }


            Vector2 input = thisTickInput.Move;

            if (input != Vector2.zero)
            {
                _lastInput = input;
            }

            if (_lastInput != Vector2.zero)
            {
                randomInput = _lastInput.normalized;
            }
            else
            {
                // With no input ever recorded, the model's facing on the ground plane becomes the
                // base, and it is stored so later ticks keep it.
                _lastInput = new Vector2(_model.transform.forward.x, _model.transform.forward.z).normalized;
                randomInput = _lastInput;
            }

            randomInput = MathUtils.Rotate(randomInput, currentRangeAngle);

            return randomInput;
        }

        public override void ProcessAbility()
        {
            if (!AbilityPermitted)
            {
                return;
            }

            HandleMovement();
        }

        /// <summary>
        /// Transitions can chain within one call: landing while Falling goes to Idle, and the
        /// Walking check just after can switch straight to Walking if the controller is already
        /// moving.
        /// </summary>
        private void HandleMovement()
        {
            CheckJustGotGrounded();

            if (!_controller.Grounded)
            {
                if ((MovementState.CurrentState == CharacterStates.MovementStates.Walking) || (MovementState.CurrentState == CharacterStates.MovementStates.Idle))
                {
                    MovementState.ChangeState(CharacterStates.MovementStates.Falling);
                }
            }

            if (_controller.Grounded && (MovementState.CurrentState == CharacterStates.MovementStates.Falling))
            {
                MovementState.ChangeState(CharacterStates.MovementStates.Idle);
            }

            // if we moved, we're walking
            if (_controller.Grounded && (_controller.CurrentMovement.magnitude > IdleThreshold) && (MovementState.CurrentState == CharacterStates.MovementStates.Idle))
            {
                MovementState.ChangeState(CharacterStates.MovementStates.Walking);
            }

            if ((MovementState.CurrentState == CharacterStates.MovementStates.Walking) && (_controller.CurrentMovement.magnitude <= IdleThreshold))
            {
                MovementState.ChangeState(CharacterStates.MovementStates.Idle);
            }

            SetMovement();
        }

        private void SetMovement()
        {
            _currentInput.x = _horizontalMovement;
            _currentInput.y = _verticalMovement;
            _normalizedInput = _currentInput.normalized;

            // if acceleration is equal to zero, we're moving at full speed (no accel curve), and an
            // interpolated movement speed follows at its full rate
            if ((Acceleration == 0f) || (Deceleration == 0f))
            {
                // Raw input is used unnormalized here, so an analog stick length passes straight
                // through.
                _lerpedInput = _currentInput;
                _acceleration = 1f;
            }
            // otherwise, we smooth our movement
            else
            {
                // we check if we're still or not.
                if (_normalizedInput.magnitude == 0f)
                {
                    // With Deceleration 10 and a tick rate of 0.02, the lerp factor is 0.2, so
                    // _acceleration goes from 1 to 0.8 and the smoothed input shrinks to 0.96 of
                    // its length on that tick.
                    _acceleration = Mathf.Lerp(_acceleration, 0f, Deceleration * TimeData.TickRate);
                    _lerpedInput = Vector2.Lerp(_lerpedInput, _lerpedInput * _acceleration, TimeData.TickRate * Deceleration);
                }
                else
                {
                    // With Acceleration 10 and a tick rate of 0.02, _acceleration rises from 0 to
                    // 0.2, then 0.36, then 0.488, approaching 1.
                    _acceleration = Mathf.Lerp(_acceleration, 1f, Acceleration * TimeData.TickRate);
                    // Digital input uses the normalized direction, so diagonals are no faster;
                    // analog input keeps a partial stick length. Both are capped at the current
                    // _acceleration.
                    _lerpedInput = AnalogInput ? Vector2.ClampMagnitude(_currentInput, _acceleration) : Vector2.ClampMagnitude(_normalizedInput, _acceleration);
                }
            }

            _movementVector.x = _lerpedInput.x;
            _movementVector.y = 0f;
            _movementVector.z = _lerpedInput.y;

            // movement speed
            if (InterpolateMovementSpeed)
            {
                // The speed eases toward its target at a rate scaled by _acceleration, so it
                // barely changes while input is ramping up from rest.
                _movementSpeed = Mathf.Lerp(_movementSpeed, MovementSpeed * MovementSpeedMultiplier, _acceleration * TimeData.TickRate);
            }
            else
            {
                _movementSpeed = MovementSpeed * MovementSpeedMultiplier;
            }

            _movementVector *= _movementSpeed;

            // we clamp our results to the move speed. As we do all the interpolation thing above,
            // our results were sometimes going a bit over the move speed.
            if (_movementVector.magnitude > MovementSpeed)
            {
                _movementVector = Vector3.ClampMagnitude(_movementVector, MovementSpeed);
            }

            // The decay above shrinks the smoothed input by a fraction each tick and never reaches
            // exactly zero, so movement is cut to zero once both the input and the controller's
            // speed fall below IdleThreshold.
            if ((_currentInput.magnitude <= IdleThreshold) && (_controller.CurrentMovement.magnitude < IdleThreshold))
            {
                _movementVector = Vector3.zero;
            }
            _controller.SetMovement(_movementVector);
        }

        /// <summary>
        /// Overrides the axes directly; HandleInput overwrites them the next time it runs with
        /// InputAuthorized set.
        /// </summary>
        public void SetHorizontalAndVerticalMovement(float horizontal, float vertical)
        {
            _horizontalMovement = horizontal;
            _verticalMovement = vertical;
        }

        private void CheckJustGotGrounded()
        {
            if (_controller.JustGotGrounded)
            {
                MovementState.ChangeState(CharacterStates.MovementStates.Idle);
            }
        }


        
        private void OnStateChange()
        {
            if (_playerItem.CurrentState() == PlayerState.Queue)
            {
                ResetChassedMovement();
            }
        }

        /// <summary>
        /// Restarts the sweep from the base direction, with a fresh limit and a random starting
        /// direction.
        /// </summary>
        private void ResetChassedMovement()
        {
            currentRangeAngle = 0;

            // Random.Range with int bounds excludes the upper bound, so this picks 0 or 1 and
            // reverses the sweep half the time.
            if (1 == UnityEngine.Random.Range(0, 2))
            {
                rotationSpeed *= -1f;
            }

            iterationRangeAngle = UnityEngine.Random.Range(minRangeAngle, maxRangeAngle);
        }
        
        /// <summary>
        /// Unsubscribes the handler added in Initialization, so the player's state machine stops
        /// calling into this destroyed component.
        /// </summary>
        private void OnDestroy()
        {
            _playerItem.StateManager.GetStateMachine().OnStateChange -= OnStateChange;
        }            
        

    }
}
