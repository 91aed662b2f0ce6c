/*
 * Movement base for balls and players, built on TopDownController3D. It keeps a
 * _theoreticalVelocity whose size, outside Neutral, follows the BallSpeedState's currentSpeed.
 * Each ProcessUpdate reads that velocity, adds gravity, moves the character controller and stores
 * the result back. Kicks run through StartGettingKicked, which freezes movement and holds the
 * speed state, and later GetKicked, which sets the new direction and reports the end of the kick
 * to the server. ApplyResult is left for subclasses to override.
 */
using MoreMountains.Feedbacks;
using DralaLio.PlayerComponents;
using UnityEngine;
using UnityEngine.Events;

namespace DralaLio.BallComponent
{
    public abstract class ItemController : TopDownController3D
    {
        public delegate void BallImpactEvent(ComponentManager ball);

        public float  standingBallKickForce;
        public float  mass;
        public float  radiusOffset;
        public float  bounciness;
        public float  friction;
        public float  currentFriction;
        public LayerMask wallLayer;
        public float speedModifier = 1;
        /// <summary>
        /// Velocity kept between updates. _newVelocity is derived from it by dividing by mass.
        /// </summary>
        public Vector3 _theoreticalVelocity = Vector3.zero;
        private float _lastKickTime;
        public ComponentManager componentManager;

        public bool shouldBeStun;
        public bool shouldStandUp;
        public bool shouldDie;
        public bool shouldIgnoreCollision;   

        public BallImpactEvent OnImpactWithBall;

        private Vector3 previousPos;
        private Vector3 currentPos;

        void Start()
        {
            // The controller does not take part in physics collision detection; overlap recovery
            // is enabled.
            _characterController.detectCollisions = false;
            _characterController.enableOverlapRecovery = true;
        }

        protected override void Awake()
        {
            base.Awake();
            currentFriction = friction;
            componentManager = GetComponent<ComponentManager>();
        }

        public Vector3 GetPreviousPos() => previousPos;

        public void UpdateCurrentPos()
        {
            previousPos = currentPos;
            currentPos = transform.position;
        }

        public void InvokeOnImpactWithBall(ComponentManager ball)
        {
            if (OnImpactWithBall != null)
                OnImpactWithBall(ball);
        }

        /// <summary>
        /// The order matters. Gravity and the velocity change apply before the move, and storing
        /// the velocity afterwards re-applies the speed tier to its size.
        /// </summary>
        protected override void ProcessUpdate()
        {
            _newVelocity = GetCurrentVelocity();

            AddGravity();
            ComputeVelocityDelta();
            MoveCharacterController();
            StickToTheGround();

            SetTheoreticalVelocity(_newVelocity);

            UpdateCurrentPos();
        }

        protected virtual void MoveCharacterController()
        {
            _groundNormal = Vector3.zero;

            // The controller moves only while the second collider is enabled and the object is
            // active.
            if (GetComponentManager().secondCollider.enabled && gameObject.activeSelf)
            {
                if (componentManager.IsGettingKicked())
                {
                    // While being kicked, horizontal motion is cleared and the controller is not
                    // moved, so the item stays in place.
                    _motion = new Vector3(0, _motion.y, 0);
                }
                else
                {
                    _characterController.Move(_motion);
                }
            }

            // Assign last memory for the feedbacks to play
            _lastHitPoint = _hitPoint;
            _lastGroundNormal = _groundNormal;
        }
        
        protected virtual void AddGravity()
        {
            if (!GravityActive)
                return;

            if (Grounded)
            {
                _newVelocity.y = 0f;
            }
            else
            {
                // Falling speed grows by Gravity times mass per tick, down to no faster than
                // MaximumFallSpeed.
                _newVelocity.y = _theoreticalVelocity.y - Gravity * mass * TimeData.TickRate;
                _newVelocity.y = Mathf.Max(_newVelocity.y, -MaximumFallSpeed);
            }
        }
        
        public virtual void ApplyResult(Vector3 appliedVelocity, SpeedState newSpeedState, ComponentManager other)
        {

        }

        public virtual Vector3 GetCurrentVelocity()
        {
            if (!GetComponentManager().BallSpeedState.CompareSpeedState(SpeedState.Neutral))
            {
                return _theoreticalVelocity.normalized * GetComponentManager().BallSpeedState.currentSpeed;
            }
            else
            {
                return _theoreticalVelocity;
            }
        }

        /// <summary>
        /// In Neutral, or when affectSpeedState is set, the size is capped at
        /// regularMinimumVelocity. Example: (3,0,4) with cap 2 becomes (1.2,0,1.6), and mass 2
        /// makes _newVelocity (0.6,0,0.8). In other tiers only the direction of vel is kept.
        /// </summary>
        public void SetTheoreticalVelocity(Vector3 vel, bool affectSpeedState = false)
        {
            if (!GetComponentManager().BallSpeedState.CompareSpeedState(SpeedState.Neutral) && !affectSpeedState)
            {
                _theoreticalVelocity = vel.normalized * GetComponentManager().BallSpeedState.currentSpeed * speedModifier;
            }
            else
            {
                _theoreticalVelocity = vel.normalized *
                                       Mathf.Min(vel.magnitude,
                                           SingletonMB<GameType>.Instance.gamePhysicData.regularMinimumVelocity);
            }
            _newVelocity = _theoreticalVelocity / mass ;
        }

        public override void Reset()
        {
            base.Reset();

            currentFriction = friction;

            GetComponentManager().SetKicker(null);
            shouldIgnoreCollision = false;
        }

        /// <summary>
        /// Stopping the lerp holds the current speed during the kick. The overcharge count grows
        /// only at Devestating.
        /// </summary>
        public virtual void StartGettingKicked(PlayerKick kicker)
        {
            GetComponentManager().SetKicker(kicker);
            GetComponentManager().BallSpeedState.StopLerpSpeed();
            GetComponentManager().BallSpeedState.IncrementBallOvercharge();
            SetTheoreticalVelocity(Vector2.zero);
        }

        public void StopGettingKicked()
        {
            GetComponentManager().SetKicker(null);

            byte id = GetComponentManager().Id;
            bool isPlayer = GetComponentManager() is PlayerItem;
            SingletonMB<LevelManagerServer>.Instance.Sender.StopGettingKickedEvent(id, isPlayer);
        }

        /// <summary>
        /// Outside Neutral, only the direction of kickDir counts, because SetTheoreticalVelocity
        /// rescales it to the tier speed. Vertical velocity is carried over.
        /// </summary>
        public virtual void GetKicked(PlayerItem kicker, Vector2 kickDir)
        {
            GetComponentManager().BallImpactDetection.SetLastImpact(kicker);
            GetComponentManager().BallImpactDetection.impactHistory.Initialise(Time.time, transform.position, new Vector3(kickDir.x, 0, kickDir.y), kicker, true);
            SetTheoreticalVelocity(new Vector3(kickDir.x, _theoreticalVelocity.y, kickDir.y));
            _lastKickTime = Time.time;
            StopGettingKicked();
        }

        public float GetLastKickTime() => _lastKickTime;
        public float GetTheoriticalVelocityMagnitude() => _theoreticalVelocity.magnitude;
        public Vector3 GetTheoriticalVelocity() => _theoreticalVelocity;

        public virtual ComponentManager GetComponentManager()
        {
            if (componentManager == null)
            {
                componentManager = GetComponent<ComponentManager>();
            }

            return componentManager;
        }
    }
}
