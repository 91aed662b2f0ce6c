/*
 * Speed tier of a ball or player, Neutral through Unstoppable, where priority is the tier's
 * integer value. Entering any tier except Neutral sets currentSpeed to that tier's velocity and
 * runs Wait, then Decrease, then Delay, through Tick. At the end it drops one tier and repeats
 * until Neutral, which raises OnSetSpeedStateToNeutral. Tick must be called each game tick from
 * outside. The static helpers turn speeds and tiers into priorities, resolve impact winners and
 * give stun times. For a PlayerItem, state-machine changes can reset priorities or force Neutral.
 */
using System;
using UnityEngine;

namespace DralaLio.BallComponent
{
    public class BallSpeedState: MonoBehaviour
    {
        /// <summary>
        /// Countdown for the current phase, in seconds, decreased by TimeData.TickRate on each
        /// Tick.
        /// </summary>
        private float _timer;
        public delegate void BallEvent();

        public SpeedState speedState;
        public int priority;
        /// <summary>
        /// Tier before the last change of tier. It is updated only for PlayerItem components and is
        /// read by GetThisKickSpeedStateFromPriority.
        /// </summary>
        public int lastPriority;
        public float currentSpeed;
        /// <summary>
        /// Counts kicks taken while at Devestating. It is cleared by any change to a tier other
        /// than Devestating or Unstoppable.
        /// </summary>
        public int overchargeCounter;

        private float decelerationSpeed;
        private SpeedState delayedState;

        private LerpSpeed lerpSpeed;
        public enum LerpSpeed
        {
            None,
            Wait, Decrease, Delay
        }

        private GamePhysicData gamePhysicData;

        public BallEvent OnSetSpeedStateToNeutral;
        private ComponentManager componentManager;

        public PropertyEvent<SpeedState> Property_SpeedState = new PropertyEvent<SpeedState>();

        void Start()
        {
            gamePhysicData = SingletonMB<GameType>.Instance.gamePhysicData;
        }

        void OnEnable()
        {
            var playerItem = GetComponentManager() as PlayerItem;
            if (playerItem != null)
            {
                playerItem.StateManager.GetStateMachine().OnStateChange += OnStateChange;
            }
        }

        void OnDisable()
        {
            var playerItem = GetComponentManager() as PlayerItem;
            if (playerItem != null)
                playerItem.StateManager.GetStateMachine().OnStateChange -= OnStateChange;
        }

        /// <summary>
        /// Entering KickHold clears both priorities. After any state change, a player that is
        /// neither rolling nor being kicked drops straight to Neutral.
        /// </summary>
        private void OnStateChange()
        {
            var playerItem = GetComponentManager() as PlayerItem;
            if (playerItem.StateManager.GetStateMachine().CurrentState == PlayerState.KickHold)
            {
                priority = 0;
                lastPriority = 0;
            }

            if (!playerItem.IsRolling() && !playerItem.IsGettingKicked())
                ChangeState(SpeedState.Neutral);
        }

        public void ResetChangeSpeedState()
        {
        }

        public void StopLerpSpeed()
        {
            SetLerpSpeedState(LerpSpeed.None);
        }

        /// <summary>
        /// Phase times are divided by the mass. Example: durationHigh 2 and mass 2 give a 1 s wait.
        /// </summary>
        private void SetLerpSpeedState(LerpSpeed lerpSpeed)
        {
            this.lerpSpeed = lerpSpeed;

            switch (lerpSpeed)
            {
                case LerpSpeed.None: break;
                case LerpSpeed.Wait:
                    _timer = GetStateDuration() / GetComponentManager().ItemController.mass;
                    break;
                case LerpSpeed.Decrease:
                    _timer = GetLerpDurationFromState() / GetComponentManager().ItemController.mass;
                    // Rate chosen so that after _timer seconds currentSpeed lands on the tier's
                    // lower bound; for example speed 20 falling to 12 over 2 s with mass 1 gives 4
                    // per second.
                    decelerationSpeed = (currentSpeed - GetDecreasingSpeedFromState()) / _timer;
                    break;
                case LerpSpeed.Delay:
                    delayedState = GetDecreasingState();
                    _timer = 0.2f;// Delay stay at the bottom of the state before change to next one, to have a gap with the decreasing line
                    break;
            }
        }

        /// <summary>
        /// Each phase checks its timer only after decrementing it, so a phase can run up to one
        /// tick longer than computed.
        /// </summary>
        public void Tick()
        {
            switch (lerpSpeed)
            {
                case LerpSpeed.None: break;
                case LerpSpeed.Wait:
                    _timer -= TimeData.TickRate;
                    if (_timer <= 0)
                    {
                        SetLerpSpeedState(LerpSpeed.Decrease);
                    }
                    break;
                case LerpSpeed.Decrease:
                    // Falls linearly, at the rate worked out when Decrease began.
                    currentSpeed -= TimeData.TickRate * decelerationSpeed;
                    _timer -= TimeData.TickRate;
                    if (_timer <= 0)
                    {
                        SetLerpSpeedState(LerpSpeed.Delay);
                    }
                    break;
                case LerpSpeed.Delay:
                    _timer -= TimeData.TickRate;
                    if (_timer <= 0)
                    {
                        // ChangeState starts a new Wait for the lower tier. From Regular this
                        // reaches Neutral, which stops the cycle.
                        ChangeState(delayedState);
                    }
                    break;
            }
        }

        /// <summary>
        /// Priorities above 4 wrap to Neutral.
        /// </summary>
        public static SpeedState GetSpeedStateAccordingToPriority(int priority)
        {
            if (priority > 4)
                priority = 0;

            return (SpeedState) (byte) priority;
        }

        /// <summary>
        /// Example: with thresholds regularMinimum 5, regular 10, high 15 and devestating 20, speed
        /// 12 gives High. Speeds 17 and 25 both give Devestating, because speeds at or above
        /// devestatingVelocity are caught by the first test.
        /// </summary>
        public static int GetPriorityAccordingToSpeed(float speed)
        {
            GamePhysicData gamePhysicData = SingletonMB<GameType>.Instance.gamePhysicData;
            if (speed >= gamePhysicData.devestatingVelocity)
                return (int) SpeedState.Devestating;
            else if (speed < gamePhysicData.regularMinimumVelocity)
                return (int) SpeedState.Neutral;
            else if (speed < gamePhysicData.regularVelocity)
                return (int) SpeedState.Regular;
            else if (speed < gamePhysicData.highVelocity)
                return (int) SpeedState.High;
            else if (speed < gamePhysicData.devestatingVelocity)
                return (int) SpeedState.Devestating;
            else if (speed < gamePhysicData.unstoppableVelocity)
                return (int) SpeedState.Unstoppable;
            else
                return (int) SpeedState.Neutral;
        }

        /// <summary>
        /// Always restarts the decay from the new tier's full velocity, even when state equals the
        /// current tier.
        /// </summary>
        public void ChangeState(SpeedState state)
        {
            // Re-entering the same tier leaves lastPriority untouched, so the previous distinct
            // tier is kept.
            bool changeLastPriority = speedState != state;

            if (state != SpeedState.Devestating && state != SpeedState.Unstoppable)
                overchargeCounter = 0;

            StopLerpSpeed();

            speedState = state;
            Property_SpeedState.Fire(speedState);


            // Read after speedState is set, so this is the new tier's velocity. Neutral gives 0.
            float currentVelocity = GetVelocity();

            ChangeStateHelper(state, changeLastPriority);

            if (state == SpeedState.Neutral)
            {
                InvokeOnSetSpeedStateToNeutral();
            }
            else
            {
                currentSpeed = currentVelocity;
                SetLerpSpeedState(LerpSpeed.Wait);
            }
        }

        private void ChangeStateHelper(SpeedState state, bool changeLastPriority=true)
        {
            if (GetComponentManager() is PlayerItem && changeLastPriority)
                lastPriority = priority;
            
            priority = GetPriorityFromSpeedState(state);
        }

        public SpeedState GetSpeedState() => speedState;

        public bool CompareSpeedState(SpeedState state) => speedState == state;

        //----------PROGRESSIVE SPEED STATE CHANGE-----------------
        public void SetSpeedState(SpeedState newState)
        {
            ChangeState(newState);
        }

        /// <summary>
        /// Moves up one tier, stopping at Devestating. Unstoppable is reached only by a kick
        /// result.
        /// </summary>
        public void UpgradeSpeedState()
        {
            if (speedState == SpeedState.Neutral)
            {
                ChangeState(SpeedState.Regular);
            }
            else if (speedState == SpeedState.Regular)
            {
                ChangeState(SpeedState.High);
            }
            else if (speedState == SpeedState.High)
            {
                ChangeState(SpeedState.Devestating);
            }
        }

        /// <summary>
        /// Only raises the tier. A target at or below the current priority, or Unstoppable, is
        /// ignored.
        /// </summary>
        public void UpgradeSpeedStateTo(SpeedState state)
        {
            if (state == SpeedState.Regular && priority < 1)
            {
                ChangeState(SpeedState.Regular);
            }
            else if (state == SpeedState.High && priority < 2)
            {
                ChangeState(SpeedState.High);
            }
            else if (state == SpeedState.Devestating && priority < 3)
            {
                ChangeState(SpeedState.Devestating);
            }
        }

        //----------IMPACT SPEED STATE CHANGE-----------------
        private SpeedState GetDecreasingState()
        {
            // One tier down, clamped so that Neutral stays Neutral.
            return (SpeedState) (byte) Mathf.Max(0, (int)speedState - 1);
        }

        private float GetStateDuration()
        {
            switch (speedState)
            {
                case SpeedState.Regular: return gamePhysicData.durationRegular;
                case SpeedState.High: return gamePhysicData.durationHigh;
                case SpeedState.Devestating: return gamePhysicData.durationDevestating;
                case SpeedState.Unstoppable: return gamePhysicData.durationUnstoppable;
                default: return 0;
            }
        }

        /// <summary>
        /// Lower speed bound for each tier, which is the next tier's velocity threshold, and where
        /// Decrease ends.
        /// </summary>
        public float GetDecreasingSpeedFromState()
        {
            switch (speedState)
            {
                case SpeedState.Regular: return gamePhysicData.regularMinimumVelocity;
                case SpeedState.High: return gamePhysicData.regularVelocity;
                case SpeedState.Devestating: return gamePhysicData.highVelocity;
                case SpeedState.Unstoppable: return gamePhysicData.devestatingVelocity;
                default: return 0;
            }
        }

        public float GetLerpDurationFromState()
        {
            switch (speedState)
            {
                case SpeedState.Regular: return gamePhysicData.durationRegularToNone;
                case SpeedState.High: return gamePhysicData.durationHighToRegular;
                case SpeedState.Devestating: return gamePhysicData.durationDevestatingToHigh;
                case SpeedState.Unstoppable: return gamePhysicData.durationUnstoppableToDevestating;
                default: return 0;
            }
        }

        public float GetVelocity()
        {
            switch (speedState)
            {
                case SpeedState.Regular: return gamePhysicData.regularVelocity;
                case SpeedState.High: return gamePhysicData.highVelocity;
                case SpeedState.Devestating: return gamePhysicData.devestatingVelocity;
                case SpeedState.Unstoppable: return gamePhysicData.unstoppableVelocity;
                default: return 0;
            }
        }

        public float GetVelocity(SpeedState speedState)
        {
            switch (speedState)
            {
                case SpeedState.Regular: return gamePhysicData.regularVelocity;
                case SpeedState.High: return gamePhysicData.highVelocity;
                case SpeedState.Devestating: return gamePhysicData.devestatingVelocity;
                case SpeedState.Unstoppable: return gamePhysicData.unstoppableVelocity;
                default: return 0;
            }
        }

        public static int GetPriorityFromSpeedState(SpeedState speedState)
        {
             return (int)speedState;
        }

        /// <summary>
        /// Resolves the tier this item gets when it is hit by something of otherPriority. A hit at
        /// the same level as lastPriority goes one tier higher, up to the top tier in use; a higher
        /// lastPriority wins over otherPriority.
        /// </summary>
        public SpeedState GetThisKickSpeedStateFromPriority(int otherPriority, int otherOverchargeCounter)
        {
            // Example without Unstoppable: lastPriority 2 hit by priority 2 gives 3, Devestating.
            // lastPriority 0 hit by priority 1 gives High.
            if (otherPriority == lastPriority && otherPriority < (gamePhysicData.useUnstoppableSpeedState ? 4 : 3))
            {
                otherPriority++;
                return GetSpeedStateAccordingToPriority(otherPriority);
            }
            // A higher previous tier replaces the incoming one, so lastPriority 3 hit by priority
            // 1 is handled as 3.
            if (lastPriority > otherPriority)
                otherPriority = lastPriority;
            
            if (otherPriority <= 0)
                return SpeedState.Regular;
            if (otherPriority == 1)
            {
                //collision starting rolling + enemy not rolling
                if (otherPriority == lastPriority)
                    return SpeedState.Regular;
                return SpeedState.High;
            }
            if (otherPriority == 2) 
            {
                if (otherPriority == lastPriority)
                {
                    return SpeedState.High;
                }
                return SpeedState.Devestating;
            }
            // At the top tier in use, Unstoppable needs both the option enabled and enough
            // overcharges from the other side.
            if (otherPriority >= 3 && !gamePhysicData.useUnstoppableSpeedState ||
                otherPriority == 3 && gamePhysicData.useUnstoppableSpeedState)
            {
                if (otherOverchargeCounter >= gamePhysicData.overchargeToUnstoppable && gamePhysicData.useUnstoppableSpeedState)
                    return SpeedState.Unstoppable;
                else
                    return SpeedState.Devestating;
            }

            return SpeedState.Unstoppable; //this value is only use for stun
        }

        /// <summary>
        /// determine the winner of the impact between two ball, positive = firstBall win, negative = secondBall win, 0 no winner
        /// </summary>
        /// <param name="firstBall"></param>
        /// <param name="secondBall"></param>
        /// <returns></returns>
        public static int ComputeWinnerOfImpact(ComponentManager firstBall, ComponentManager secondBall)
        {
            // A side being kicked loses to any moving opponent, and against a priority-0 opponent
            // there is no winner. When both are being kicked, the first test decides. Otherwise
            // the higher priority wins; CompareTo returns only the sign that matters.
            if (firstBall.IsGettingKicked())
            {
                if(secondBall.BallSpeedState.priority == 0)
                {
                    return 0;
                }
                return -1;
            }
            else if (secondBall.IsGettingKicked())
            {
                if (firstBall.BallSpeedState.priority == 0)
                {
                    return 0;
                }
                return 1;
            }
            else
            {
                return firstBall.BallSpeedState.priority.CompareTo(secondBall.BallSpeedState.priority);
            }
        }

        public static float GetStunDurationFromSpeedState(SpeedState speedState)
        {
            int priority = GetPriorityFromSpeedState(speedState);
            // stunDurations is indexed by tier, so it needs one entry per tier that can reach this
            // call.
            return SingletonMB<GameType>.Instance.gamePhysicData.stunDurations[priority];
        }

        public float GetThisStunDuration() => GetStunDurationFromSpeedState(speedState);

        //----------MISC-------------------------------
        public void IncrementBallOvercharge() { if (speedState == SpeedState.Devestating) overchargeCounter++; }

        private void InvokeOnSetSpeedStateToNeutral()
        {
            if (OnSetSpeedStateToNeutral != null)
                OnSetSpeedStateToNeutral();
        }

        /// <summary>
        /// Looks the component up once and caches it.
        /// </summary>
        private ComponentManager GetComponentManager()
        {
            if (componentManager == null)
            {
                componentManager = GetComponent<ComponentManager>();
            }

            return componentManager;
        }
    }
}
