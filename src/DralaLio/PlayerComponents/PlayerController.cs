/*
 * Moves the player's character each tick in a way chosen by the current PlayerState, and handles
 * falling off the ground, friction, kicks, impact results and a timed stand-up push. Standing,
 * light rolling and movable dashing start from Velocity with player input, while Freeze,
 * StrongRolling and EndLimit carry on _theoreticalVelocity without input. ApplyResult and
 * GetKicked turn impacts into stun, stand-up or death, and a started push runs in ProcessUpdate
 * after the state step until its duration ends. OnStateChange, subscribed to the state machine
 * while enabled, cancels the push on Freeze and EndLimit.
 */
using UnityEngine;
using MoreMountains.Tools;
using DralaLio.BallComponent;

namespace DralaLio.PlayerComponents
{
    public class PlayerController : ItemController
    {
        /// <summary>
        /// While IsStandingUp, ProcessUpdate sets movement to standUpAfterImpactDir times the curve
        /// value times 20, sampling the curve over the 0 to 1 fraction of standingUpDuration
        /// elapsed.
        /// </summary>
        public AnimationCurve standUpAfterImpactSpeedCurve;
        public Vector3 standUpAfterImpactDir;
        public bool IsStandingUp = false; 
        private float standingUpDuration;
        private float standingUpTimer;
        
        /// <summary>
        /// Inspector mirrors of the state machine, updated when ProcessUpdate runs;
        /// debugPreviousState changes only when the state actually differs.
        /// </summary>
        public PlayerState debugState;
        public PlayerState debugPreviousState;

        /// <summary>
        /// Count of consecutive CheckGrounded calls that found no ground; the third such call
        /// triggers the fall response.
        /// </summary>
        private int frameWithoutGround = 0;    

        /// <summary>
        /// Seconds spent in GettingKicked_And_Standing, zeroed by StartGettingKicked before that
        /// state is entered.
        /// </summary>
        float gettingKickedTime = 0;

        protected PlayerItem playerItem;
        
        /// <summary>
        /// GetPlayerItem must run before OnStateChange, which reads the state machine through
        /// playerItem; Unity calls Awake before OnEnable, so the subscription there also finds
        /// playerItem set.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            GetPlayerItem();
            
            OnStateChange();
        }

        void OnEnable()
        {
            playerItem.StateManager.GetStateMachine().OnStateChange += OnStateChange;
        }

        void OnDisable()
        {
            playerItem.StateManager.GetStateMachine().OnStateChange -= OnStateChange;
        }

        /// <summary>
        /// Besides the base reset, makes the player stand and clears the stand-up push flag.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            
            playerItem.GetPlayerStanding().StandUp();
            IsStandingUp = false;
        }

        protected override void ProcessUpdate()
        {
            PlayerState actualPlayerState = playerItem.StateManager.GetStateMachine().CurrentState;

            if (debugState != actualPlayerState)
                debugPreviousState = debugState;
            
            debugState = actualPlayerState;

            switch (actualPlayerState)
            {
                // Player-driven path: starts from the actual Velocity, adds input and gravity,
                // moves, then recomputes the velocity from the movement made.
                case PlayerState.Standing:
                case PlayerState.LightRolling:
                    _newVelocity = Velocity;
                    
                    AddInput();
                    AddGravity();
                    
                    ComputeVelocityDelta();
                     
                    MoveCharacterController();
                    
                    ComputeNewVelocity();
                    StickToTheGround();
                    CheckGrounded();
                    break;
                
                // Uncontrolled path: starts from _theoreticalVelocity, adds only gravity, and
                // writes the result back as the theoretical velocity, so the motion carries over
                // between ticks without input.
                case PlayerState.Freeze:
                case PlayerState.StrongRolling:
                case PlayerState.EndLimit:

                    _newVelocity =  _theoreticalVelocity;
                    AddGravity();
                    ComputeVelocityDelta();
                    MoveCharacterController();
                    
                    StickToTheGround();
                    SetTheoreticalVelocity(_newVelocity);
                    CheckGrounded();
                    break;
                
                // While dashing, the character moves only if the kick allows it; otherwise nothing
                // moves this tick, gravity included.
                case PlayerState.Dashing:

                    if (playerItem.GetPlayerKick().CanMove())
                    {
                        _newVelocity = Velocity;
                        AddInput();
                        AddGravity();
                    
                        ComputeVelocityDelta();
                     
                        MoveCharacterController();
                    
                        ComputeNewVelocity();
                        StickToTheGround();
                        CheckGrounded();
                    }
                    
           
                    break;
                
                // No movement is processed here; once 0.7 seconds of tick time have built up,
                // StandUp is called, and again on every later tick while this state lasts.
                case PlayerState.GettingKicked_And_Standing:
                    
                    gettingKickedTime += TimeData.TickRate;

                    if (gettingKickedTime >= 0.7f)
                    {
                        playerItem.GetPlayerStanding().StandUp();
                    }
                    
                    break;
            }
            
            // Runs after the state step in every state. When the timer reaches the duration, the
            // push ends and the player is made to stand; halfway through a curve giving 0.5 there,
            // the movement is the direction times 10.
            if (IsStandingUp && standingUpTimer < standingUpDuration)
            {
                float curveValue = standUpAfterImpactSpeedCurve.Evaluate(standingUpTimer / standingUpDuration);
                
                SetMovement(standUpAfterImpactDir * curveValue * 20);
                standingUpTimer += TimeData.TickRate;

                if (standingUpTimer >= standingUpDuration)
                {
                    StopStandUpAfterImpact();
                    playerItem.GetPlayerStanding().StandUp();
                }
            }
            
            UpdateCurrentPos();
        }

        /// <summary>
        /// During the reveal room state the counter stays at zero, so being airborne never counts.
        /// Otherwise the first two ungrounded calls return early, and the third and every later one
        /// while still ungrounded trigger the fall response, since the counter is not reset there;
        /// one grounded call resets it.
        /// </summary>
        public virtual void CheckGrounded()
        {
            if (SingletonMB<LevelManagerServer>.Instance.RoomState is RoomState_RevealPlayers)
                frameWithoutGround = 0;
            else
            {
                if (!IsGroundedTest())
                {
                    frameWithoutGround++;

                    if (frameWithoutGround < 3)
                        return;

                    PlayerState actualPlayerState = playerItem.StateManager.GetStateMachine().CurrentState;

                    switch (actualPlayerState)
                    {
                        case PlayerState.Freeze:
                        case PlayerState.EndLimit:
                            
                            break;
                        // Any state except Freeze and EndLimit becomes a strong roll at the
                        // regular minimum speed in its current direction; in Sumo the velocity is
                        // instead the horizontal position (x, 0, z), pointing away from the world
                        // origin with a length equal to the distance from it.
                        default:

                            Vector3 velocityDir = playerItem.ItemController.GetCurrentVelocity().normalized;

                            Vector3 dir = velocityDir * SingletonMB<GameType>.Instance.gamePhysicData.regularMinimumVelocity;

                            if (SingletonMB<GameType>.Instance.gameModeData.multiplayerGameMode ==
                                MultiplayerGameMode.Sumo)
                                dir = new Vector3(transform.position.x, 0, transform.position.z);


                            playerItem.StateManager.GetStateMachine().ChangeState(PlayerState.StrongRolling);
                            playerItem.ItemController.SetTheoreticalVelocity(dir);
                            break;
                    }

                    // Stun and movement lock apply in every state, Freeze and EndLimit included.
                    playerItem.GetPlayerEffectManager().AddStun(5);
                    playerItem.DeactivateMovement();
                }
                else
                {
                    frameWithoutGround = 0;
                }
            }
        }
        
        /// <summary>
        /// No friction is applied while the stand-up push runs or while in the air.
        /// </summary>
        protected override void HandleFriction()
        {
            if (IsStandingUp)
                return;
            
            if (!Grounded)
                return;
            
            if (IsStanding())
            {
                // Standing states lerp horizontal movement toward zero by TickRate * friction,
                // e.g. 0.1 keeps 90% of x and z each tick, leaving y untouched.
                Vector3 speed = CurrentMovement;
                Vector2 speedXZ = Vector2.Lerp(new Vector2(speed.x, speed.z), Vector2.zero, TimeData.TickRate * friction);
                speed.x = speedXZ.x;
                speed.z = speedXZ.y;
                SetMovement(speed);
            }
            else
            {
                // Rolling states add a force of TickRate * mass * coefficient against the
                // velocity, using freezeFriction in Freeze. Comparing squared lengths equals
                // comparing lengths, so a step larger than the speed stops the player instead of
                // reversing it: with speed 2, a step of 0.5 leaves 1.5 and a step of 3 gives zero.
                Vector3 reverseVect = -_theoreticalVelocity.normalized;
                Vector3 forceFriction;
                
                if (playerItem.IsState(PlayerState.Freeze))
                {
                    forceFriction = reverseVect * TimeData.TickRate * mass * SingletonMB<GameType>.Instance.gamePhysicData.freezeFriction;
                }
                else
                {
                    forceFriction = reverseVect * TimeData.TickRate * mass * currentFriction;
                }
               
                Vector3 velocityAfterFriction;

                if (forceFriction.sqrMagnitude >  _theoreticalVelocity.sqrMagnitude)
                {
                    velocityAfterFriction = Vector3.zero;
                }
                else
                {
                    velocityAfterFriction = _theoreticalVelocity + forceFriction;
                }
                
                SetTheoreticalVelocity(velocityAfterFriction);
            }
        }

        /// <summary>
        /// A push already running is not restarted; a new one needs StopStandUpAfterImpact first or
        /// must wait for the current one to end.
        /// </summary>
        public void StandUpAfterImpact(Vector3 dir , float duration)
        {
            if (IsStandingUp)
                return;
            
            standUpAfterImpactDir = dir;
            IsStandingUp = true;
            standingUpDuration = duration;
            standingUpTimer = 0;
        }

        public void StopStandUpAfterImpact()
        {
            standingUpDuration = 0;
            IsStandingUp = false; 
            standingUpTimer = 0;
        }

        public bool IsStanding()
        {
            PlayerState actualPlayerState = playerItem.StateManager.GetStateMachine().CurrentState;
                    
            return actualPlayerState == PlayerState.Standing || actualPlayerState == PlayerState.LightRolling;
        }

        /// <summary>
        /// Invincible players ignore the kick; the timer is zeroed before the state change so the
        /// 0.7 second count in ProcessUpdate starts fresh.
        /// </summary>
        public override void StartGettingKicked(PlayerKick playerKick)
        {
            if (playerItem.GetPlayerEffectManager().IsInvincible())
                return;
            
            gettingKickedTime = 0;
                    
            playerItem.StateManager.ChangeState(PlayerState.GettingKicked_And_Standing);
                    
            base.StartGettingKicked(playerKick);
        }

        /// <summary>
        /// Invincible players ignore the kick. Otherwise the stun length comes from the player's
        /// BallSpeedState, the server sender is told, and the base class applies the kick last.
        /// </summary>
        public override void GetKicked(PlayerItem kicker,Vector2 kickDir)
        {
            if (playerItem.GetPlayerEffectManager().IsInvincible())
                return;
            
            // Someone kicked in the middle of the getting-kicked state turns into a strong roll,
            // before the stun takes the state over.
            if (playerItem.IsGettingKicked())
                GetPlayerItem().StateManager.ChangeState(PlayerState.StrongRolling);

            float stunDuration = GetPlayerItem().BallSpeedState.GetThisStunDuration();
            playerItem.GetPlayerEffectManager().AddStun(stunDuration);
                    
            SingletonMB<LevelManagerServer>.Instance.Sender.PlayerGettingKicked(playerItem.Id);
                    
            base.GetKicked(kicker,kickDir);
        }

        /// <summary>
        /// Consumes the impact flags, clearing each one it acts on. A pending stand-up starts only
        /// when no stun is pending, with its duration looked up in standUpDurations by the new
        /// speed state's priority; a stun cancels any running push and drops the pending stand-up.
        /// Death is handled separately, passing the impact from the other object's
        /// BallImpactDetection.
        /// </summary>
        public override void ApplyResult(Vector3 appliedVelocity, SpeedState newSpeedState,  ComponentManager other)
        {
            if (shouldStandUp && !shouldBeStun)
            {
                int index = BallSpeedState.GetPriorityFromSpeedState(newSpeedState);
                
                float duration = SingletonMB<GameType>.Instance.gamePhysicData.standUpDurations[index];
                                
                playerItem.playerController.StandUpAfterImpact(appliedVelocity.normalized,duration);
                shouldStandUp = false;
            }

            if (shouldBeStun)
            {
                StopStandUpAfterImpact();
                shouldStandUp = false;

                float duration = BallSpeedState.GetStunDurationFromSpeedState(newSpeedState);

                playerItem.GetPlayerEffectManager().AddStun(duration);
                SingletonMB<LevelManagerServer>.Instance.Sender.TakeImpactEvent(playerItem.Id);
                
                shouldBeStun = false;
            }

            if (shouldDie)
            {
                SingletonMB<LevelManagerServer>.Instance.ProcessPlayerKilled(playerItem,killReason.Knockback,other.BallImpactDetection.GetImpactToGive());
                shouldDie = false;
            }
        }

        /// <summary>
        /// Standing states report the character's actual Velocity; other states use the base
        /// result.
        /// </summary>
        public override Vector3 GetCurrentVelocity()
        {
            if (IsStanding())
                return Velocity;

            return base.GetCurrentVelocity();
        }

        /// <summary>
        /// Entering Freeze from a state other than Standing, LightRolling or Dashing seeds
        /// _theoreticalVelocity with the current Velocity, which the Freeze branch of ProcessUpdate
        /// then carries on.
        /// </summary>
        void OnStateChange()
        {
            PlayerState actualPlayerState = playerItem.StateManager.GetStateMachine().CurrentState;
            PlayerState prevPlayerState = playerItem.StateManager.GetStateMachine().PreviousState;
            
            switch (actualPlayerState)
            {
                case PlayerState.EndLimit:
                    StopStandUpAfterImpact();
                    break;
                
                case PlayerState.Freeze:
                    StopStandUpAfterImpact();
                    
                    if(prevPlayerState !=PlayerState.Standing &&prevPlayerState !=PlayerState.LightRolling&&prevPlayerState !=PlayerState.Dashing)
                        SetTheoreticalVelocity(Velocity);
                    
                    break;
            }
        }

        /// <summary>
        /// Fetches and caches the PlayerItem on first call, so it works even before Awake has
        /// stored it.
        /// </summary>
        public PlayerItem GetPlayerItem()
        {
            if (playerItem == null)
                playerItem = GetComponent<PlayerItem>();

            return playerItem;
        }
    }
}
