/*
 * Drives a computer-controlled player in a mode where one player at a time is the rules object's
 * current holder (the "cursed" player), turning that into joystick, roll and kick inputs through
 * aiController on each Tick. The bot is in one of three states (nobody cursed, itself cursed, or
 * another player cursed) and one of three strategies. PinkBall and Wander take over whole ticks
 * until their duration runs out; otherwise the state decides whether it chases a random grounded
 * player, flees the cursed one or roams. Kicks run as a small state machine (press, aim, release)
 * that advances one step per tick, and a player-kick release switches to a short wander. Cooldowns
 * count down at the top of each tick and are refilled at the end of a full tick, so a gate that
 * reaches zero is usually open for a single full tick. Initialize must run before the first Tick,
 * since it fetches the rules object and the arena bounds.
 */
using System.Collections.Generic;
using FMODUnity;
using JetBrains.Annotations;
using UnityEngine;
using DralaLio.BallComponent;
using DralaLio.SpecialRules;
using Random = UnityEngine.Random;

namespace DralaLio.PlayerComponents
{
    /// <summary>
    /// Holds all per-bot state for the mode. Unity serializes its public and [SerializeField]
    /// fields, and InitializeDifficulty overwrites most tunables from the difficulty data.
    /// </summary>
    public class JinxAI : AIBrain
    {
        /// <summary>
        /// Rules object whose currentHolder marks the cursed player. Initialize replaces any
        /// inspector value with the first entry of the level's special rules data, cast to
        /// HotPotatoSpecialRules.
        /// </summary>
        [SerializeField] private HotPotatoSpecialRules jinxRules;

        public int difficultyLevel;
        public int tickCount;
        public bool shouldRoll;
        public bool shouldStandUp;

        /// <summary>
        /// Backing field of targetPos, the world point the joystick steers toward.
        /// SetNewTargetJinx, the flee helpers, pink-ball positioning and SetRandomPosAsNewTarget
        /// all write it.
        /// </summary>
        public Vector3 _targetPos;

        /// <summary>
        /// Player aimed at during kicks and pink-ball play. In the Other state it is set to the
        /// cursed player on each full tick that reaches that branch.
        /// </summary>
        public PlayerItem targetPlayer;
        public bool isTargetingSecondaryTarget;
        /// <summary>
        /// Set when HandleTargetType starts its one wander for the no-curse case. It is cleared
        /// when a wander times out, so the next idle stretch can start another.
        /// </summary>
        private bool hasSetRandomPos;

        /// <summary>
        /// Current mode. PinkBall and Wander each own the tick until their timer expires and then
        /// fall back to Attack, which runs the state-driven logic.
        /// </summary>
        private Strategy strategy;

        private KickState previousKickState;

        /// <summary>
        /// Kick machine step, advanced once per call by HandleKickState or HandleKickStateForBall:
        /// None, PreparingToKick (press), Aim, Release.
        /// </summary>
        private KickState currentKickState;

        private float timeSinceLastKick;
        /// <summary>
        /// Seconds of aiming left after the press, loaded from aimTimeAfterKick.
        /// </summary>
        private float timeLeftToAim;
        /// <summary>
        /// Kick cooldown. The approach checks start a new kick only when it is at or below zero,
        /// and the end of a full tick refills it to refreshRateKick.
        /// </summary>
        private float timeSinceKickForKick;

        [Tooltip("degrees of randomness when aiming")] public float randomness;

        [Tooltip("refresh rate of the roll input in seconds")]
        public float refreshRateRoll;

        [Tooltip("refresh rate of the standUp input in seconds")]
        public float refreshRateStandUp;

        /// <summary>
        /// Roll and stand-up cooldowns, refilled to refreshRateRoll and refreshRateStandUp at the
        /// end of a full tick once they have run out.
        /// </summary>
        private float tRoll;
        private float tStandUp;
        private Vector3 targetHole;
        /// <summary>
        /// Records whether nobody, this bot, or another player holds the curse. updateBotJinxState
        /// recomputes it on every full tick.
        /// </summary>
        private BotJinxState botJinxState;
        private int roll_cooldown;
        /// <summary>
        /// Records whether an exposed player was seen on the previous full tick. The change from
        /// false to true starts a wander, and while it is true a target is picked each full tick.
        /// </summary>
        private bool visiblePlayers;
        /// <summary>
        /// Lets the flee noise be rolled once per pair of flee points; the Other branch of Tick
        /// sets and clears it.
        /// </summary>
        private bool shouldGenerateNoise = true;
        private BallItem targetPinkBall;
        /// <summary>
        /// Range in seconds for how long pink-ball mode lasts.
        /// </summary>
        public float pinkLowerBound = 4f;
        public float pinkUpperBound = 6f;
        /// <summary>
        /// Post-kick lock on the Hide roll presses in RollingHandler. Every kick step sets it to 1
        /// second.
        /// </summary>
        private float timeSinceLastKickForRoll;
        /// <summary>
        /// Counts down to the next pink-ball roll only while the strategy is not PinkBall, and
        /// starts full.
        /// </summary>
        public float pinkCooldownMeter;
        public float pinkCooldownMax = 10f;
        public float pinkProbability = 0.8f;
        private float pinkDuration;
        public float minX;
        public float maxX;
        public float minZ;
        public float maxZ;
        private bool isRolling;
        public float refreshRateKick;
        public float refreshRateKickDefense;
        /// <summary>
        /// Cooldown for the defensive kick at the cursed player. The check accepts values up to
        /// 0.2, so that kick may fire before the timer fully empties.
        /// </summary>
        public float timeSinceKickDefense;
        /// <summary>
        /// Distance under which the bot kicks without the cooldown check, and under which a wander
        /// target is replaced. Only InitializeDifficulty sets it, so it stays 0 until that runs.
        /// </summary>
        private float veryCloseThreshold;
        private float wanderDelayForRelease;
        
        private float tPlayerReload;
        #region Flee
        //need this to update fleeing when on border
      
        private Vector3 randomNoiseVector = Vector3.zero;
        /// <summary>
        /// Scale that turns a flee direction into a world point; 7 maps a unit direction to a point
        /// 7 units from the origin.
        /// </summary>
        public float distanceMultiplier = 7f;
        /// <summary>
        /// Range in seconds for the short wander that follows each player-kick release.
        /// </summary>
        private float minBoundForRelease = 0.3f;
        private float maxBoundForRelease = 0.6f;
        #endregion 
        #region Wander
        private bool wandering;
        /*
         * Bounds for how long to wander
         */
        public float wanderLowerBound = 2f;
        public float wanderUpperBound = 3f;
        public float dotThreshold = 0.8f;
       
        /// <summary>
        /// Seconds left of the current wander. Wander or a kick release sets it, and only the
        /// Wander branch of Tick drains it.
        /// </summary>
        public float wanderDuration;
        public Vector3 wanderTarget;
        /// <summary>
        /// Toggles between the adaptive flee point and the plain one in the Other state. While true
        /// it also makes FleePosition halve its distance and add noise.
        /// </summary>
        private bool secondary;
        [SerializeField]
        public float wanderCooldownMax = 4f; // Time before able to re-wander
        /// <summary>
        /// Counts down only while not wandering. When it runs out with the kick idle, a wander is
        /// rolled.
        /// </summary>
        private float wanderCooldownMeter;
        [SerializeField]
        public float wanderProbability = 0.3f;
        #endregion 
        #region Annoy Players
        private float annoyCooldownMeter;
        /// <summary>
        /// Set true whenever a player kick ends in a wander, and false when a wander times out.
        /// </summary>
        public bool wanderAfterKick;

        #endregion
        
        #region Distances
        
        /// <summary>
        /// Seconds spent aiming after the press before releasing.
        /// </summary>
        [SerializeField] private float aimTimeAfterKick = 1;
        /// <summary>
        /// Hysteresis band: with these defaults the bot rolls when 2.7 or more from its target and
        /// stands up within 2.5, so between the two it keeps its current posture.
        /// </summary>
        private float distanceToRoll = 2.7f;
        private float distanceToStandUp = 2.5f;
        /// <summary>
        /// Distance to targetPos under which a cooldown-gated kick may start; it comes from the
        /// difficulty data.
        /// </summary>
        public float closeForKickThreshold;
        #endregion

        #region Startdelay

        /// <summary>
        /// Delay for starting ai behaviour to not start immediately
        /// </summary>
        [Tooltip("Max delay before starting ai behaviour")]
        public float MaxStartDelay;

        /// <summary>
        /// Remaining start delay. Tick does nothing else while it is positive.
        /// </summary>
        private float randomStartDelay;

        #endregion

        /// <summary>
        /// Reads and writes _targetPos with no extra logic.
        /// </summary>
        public Vector3 targetPos
        {
            get
            {
                return _targetPos;
            }
            set
            {
                _targetPos = value;
            }
        }
        

        [Tooltip("Chance to chose the best target  1 = always chose best target")] public float choseBestTargetChance;
   
        /// <summary>
        /// Must be called before the first Tick. It zeroes the roll timers, draws the start delay
        /// from whatever MaxStartDelay holds now, and fills both hazard meters so the first wander
        /// and pink rolls wait a full cooldown. It also fetches the rules object and copies the
        /// arena's x and z limits that CloseToBorder uses.
        /// </summary>
        public override void Initialize(AIController aiController, AIDifficultyData aIDifficultyData)
        {
            base.Initialize(aiController, aIDifficultyData);
            shouldRoll = true;
            tRoll = 0f;
            tStandUp = 0f;
            randomStartDelay = Random.Range(0f, MaxStartDelay);
            wanderCooldownMeter = wanderCooldownMax;
            pinkCooldownMeter = pinkCooldownMax;
            // Precondition: the first special rules entry must be a HotPotatoSpecialRules,
            // otherwise the explicit cast throws.
            jinxRules =(HotPotatoSpecialRules)SingletonMB<LevelManagerServer>.Instance.SpecialRulesManager.datas[0];
            var bounds = aiController.GetBounds();
            minX = bounds.min.x;
            maxX = bounds.max.x;
            minZ = bounds.min.z;
            maxZ = bounds.max.z;
        }
        

       
        /// <summary>
        /// Copies every tunable from the difficulty data, overwriting field defaults and inspector
        /// values. Some values, such as veryCloseThreshold, have no other source.
        /// </summary>
        public override void InitializeDifficulty(AIDifficultyData aIDifficultyData)
        {
            #region Base Behaviour

            randomness = aIDifficultyData.randomness;
            refreshRateRoll = aIDifficultyData.refreshRateRoll;
            refreshRateStandUp = aIDifficultyData.refreshRateStandUp;
            MaxStartDelay = aIDifficultyData.MaxStartDelay;
            choseBestTargetChance = aIDifficultyData.choseBestTargetChance;

            #endregion
        

            #region Wander

            // Wander
            wanderLowerBound = aIDifficultyData.wanderLowerBound;
            wanderUpperBound = aIDifficultyData.wanderUpperBound;
            wanderProbability = aIDifficultyData.wanderProbability;
            wanderCooldownMax = aIDifficultyData.wanderCooldownMax;

            #endregion

            #region Kick

            refreshRateKick = aIDifficultyData.refreshRateKick;
            // HandleKickState
            distanceToRoll = aIDifficultyData.distanceToRoll;
            distanceToStandUp = aIDifficultyData.distanceToStandUp;
            closeForKickThreshold = aIDifficultyData.closeForKickThreshold;
            veryCloseThreshold = aIDifficultyData.veryCloseThreshold;

            #endregion

            #region Flee
            // Flee
            minBoundForRelease = aIDifficultyData.minBoundForRelease;
            maxBoundForRelease = aIDifficultyData.maxBoundForRelease;

            #endregion

            #region Pinkball

            pinkCooldownMax = aIDifficultyData.pinkCooldownMax;
            pinkProbability = aIDifficultyData.pinkProbability;
            pinkLowerBound = aIDifficultyData.pinkLowerBound;
            pinkUpperBound = aIDifficultyData.pinkUpperBound;

            distanceMultiplier = aIDifficultyData.distanceMultiplier;
            refreshRateKickDefense = aIDifficultyData.refreshRateKickDefense;

            #endregion
        }
        /// <summary>
        /// Returns the current curse holder from the rules object, or null when nobody holds it.
        /// </summary>
        public PlayerItem GetCursedPlayer()
        {
            return this.jinxRules.currentHolder;
        }

        public bool isSomeoneCursed()
        {
            if (this.jinxRules.currentHolder != null)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Only re-arms shouldRoll; timers, strategy and kick state are kept.
        /// </summary>
        public override void Reset()
        {
            shouldRoll = true;
        }

        protected override void OnImpact()
        {
            shouldStandUp = true;
        }

        protected override void OnRespawn()
        {
            shouldRoll = true;
        }

        /// <summary>
        /// Re-rolls the start delay, so the bot pauses again for up to MaxStartDelay whenever
        /// movement is re-enabled.
        /// </summary>
        protected override void OnActivateMovement()
        {
            shouldRoll = true;
            randomStartDelay = Random.Range(0f, MaxStartDelay);
        }

        /// <summary>
        /// Enters the Wander strategy toward a fresh random stage point for wanderLowerBound to
        /// wanderUpperBound seconds. A cursed bot never enters it through here, but a kick release
        /// sets Wander directly, so that wander does apply to it.
        /// </summary>
        private void Wander()
        {
            if (this.botJinxState == BotJinxState.Jinxed)
            {
                return;
            }
            SetRandomPosAsNewTarget();
            strategy = Strategy.Wander;
            wanderDuration = Random.Range(wanderLowerBound, wanderUpperBound);
        }

        /// <summary>
        /// Linear scan for the pink ball nearest the bot. It returns null when the stage has none,
        /// and on equal distances it keeps the first one found.
        /// </summary>
        private BallItem GetClosestPinkBall()
        {
            List<BallItem> balls = this.aiController.GetOnlyPinkBallsOnStage();
            float closestDistance = float.MaxValue;
            BallItem selectedBall = null;
            foreach (var ball in balls)
            {
                float distance = Vector3.Distance(player.transform.position, ball.transform.position);
                if (distance < closestDistance)
                {
                    closestDistance = distance;
                    selectedBall = ball;
                }
            }

            return selectedBall;
        }

        /// <summary>
        /// Starts PinkBall mode only if a pink ball exists. Otherwise the strategy stays as it was,
        /// and the meter, left at zero, is refilled if the tick reaches its end.
        /// </summary>
        private void Pinkball()
        {
            BallItem ball = GetClosestPinkBall();
            if (ball != null)
            {
                strategy = Strategy.PinkBall;
                pinkDuration = Random.Range(pinkLowerBound, pinkUpperBound); // You can adjust this duration
                this.targetPinkBall = ball;
            }
        }
        
        /// <summary>
        /// The empty-holder test comes first, so a null holder gives None and is never compared
        /// with player.
        /// </summary>
        private void updateBotJinxState()
        {
            if (!isSomeoneCursed())
            {
                this.botJinxState = BotJinxState.None;
                return;
            }

            if (GetCursedPlayer() == player)
            {
                this.botJinxState = BotJinxState.Jinxed;
                return;
            }
            this.botJinxState = BotJinxState.Other;
        }

        /// <summary>
        /// When small is true, only the timer countdowns run. A full tick then goes, in order:
        /// slow-ball stand-up, curse state, PinkBall or Wander mode (each returns), hazard rolls,
        /// target choice and roll handling, the cursed bot's kick, the Other state's defence and
        /// flee, any running kick, and finally steering plus timer refills.
        /// </summary>
        public override void Tick(bool small = false)
        {
            // Example: a drawn delay of 0.35 with a TickRate of 0.1 becomes 0.25, 0.15, 0.05 and
            // then -0.05 over four ticks, each of which returns here, so the fifth tick is the
            // first to act.
            if (randomStartDelay > 0f)
            {
                randomStartDelay -= TimeData.TickRate;
                return;
            }

            // Cooldowns only count down while positive. They never refill here, only at the end of
            // a full tick.
            if (timeSinceLastKickForRoll > 0f)
            {
                timeSinceLastKickForRoll -= TimeData.TickRate;
            }

            if (tRoll > 0f)
            {
                tRoll -= TimeData.TickRate;
            }

            if (tStandUp > 0f)
            {
                tStandUp -= TimeData.TickRate;
            }

            if (tPlayerReload > 0f)
            {
                tPlayerReload -= TimeData.TickRate;
            }
            // Update timers
            if (wanderCooldownMeter > 0f && strategy != Strategy.Wander)
            {
                // Hazard meters pause while their own mode runs, so a wander or pink-ball stretch
                // does not use up the next cooldown.
                wanderCooldownMeter -= TimeData.TickRate;
            }

            if (pinkCooldownMeter > 0f && strategy != Strategy.PinkBall)
            {
                pinkCooldownMeter -= TimeData.TickRate;
            }
        
            // Each Aim step adds one TickRate back to this value, so it holds roughly steady while
            // aiming.
            if (timeSinceKickForKick > 0)
            {
                timeSinceKickForKick -= TimeData.TickRate;
            }
            if (timeSinceKickDefense > 0)
            {
                timeSinceKickDefense -= TimeData.TickRate;
            }

            // Small ticks stop here, after all countdowns, with no input issued.
            if (small)
            {
                return;
            }

            // A slowed bot in ball state presses roll to leave it, gated by the stand-up cooldown.
            // This runs before any mode check, so it applies in every state and strategy.
            if (player.BallSpeedState.GetSpeedState() == SpeedState.Slow && player.CurrentState()  == PlayerState.Ball &&
                tStandUp<=0)
            {
                aiController.QuickPressRoll();
            }

            // Must run before the mode checks below, which all branch on botJinxState.
            updateBotJinxState();
            
            #region Hazard Behaviour
            // PinkBall mode owns the whole tick and returns at the end. It falls back to Attack as
            // soon as the ball reference is gone, no player is there to target, or pinkDuration
            // runs out.
            if (strategy == Strategy.PinkBall)
            {
                // A pink ball reference that compares equal to null, including a destroyed Unity
                // object, ends the mode at once.
                if (this.targetPinkBall == null)
                {
                    strategy = Strategy.Attack;
                    return;
                }
                // A target is picked when none is set yet, so the position read below has one.
                if (targetPlayer == null)
                {
                    targetPlayer = this.SelectBestPlayer(this.aiController.GetPlayersOnStage());
                }
                // None is picked while no other player is grounded.
                if (targetPlayer == null)
                {
                    strategy = Strategy.Attack;
                    return;
                }
                // Calculate direction from the ball towards the target player
                Vector3 awayFromCursedPlayer = (targetPlayer.transform.position - targetPinkBall.transform.position).normalized;

                // Define how far from the ball the bot should try to stay
                float distanceFromBall = 1.75f;

                // Set the target position to be on the opposite side of the target player relative to the ball
                targetPos = targetPinkBall.transform.position - (awayFromCursedPlayer * distanceFromBall);

                // Update the joystick direction to move towards the target position
                UpdateJoystickDirBasedOnTarget();

                // Decrement the pinkDuration timer
                pinkDuration -= TimeData.TickRate;
                // The bot stands 1.75 units behind the ball on the line from the target through
                // it: a ball at (0,0,0) and a target at (4,0,0) give targetPos (-1.75,0,0). A kick
                // starts or continues when one is already running, or when the bot is within
                // closeForKickThreshold of that spot with the kick cooldown out. Within
                // veryCloseThreshold it kicks even while the cooldown runs.
                if (this.currentKickState != KickState.None || 
                    (Vector3.Distance(player.transform.position, targetPos) < closeForKickThreshold && timeSinceKickForKick
                     <= 0f))
                {
                    if (this.currentKickState == KickState.None)
                    {
                        this.currentKickState = KickState.PreparingToKick;
                    }
                    this.HandleKickStateForBall();
                    
                } else if(Vector3.Distance(player.transform.position, targetPos) < veryCloseThreshold)
                {
                    if (this.currentKickState == KickState.None)
                    {
                        this.currentKickState = KickState.PreparingToKick;
                    }
                    this.HandleKickStateForBall();
                }

                // Check if the pinkDuration time has elapsed
                if (pinkDuration <= 0f && strategy == Strategy.PinkBall)
                {
                    strategy = Strategy.Attack;
                }
        
                // Returning here skips the refills at the end of Tick, so any timer that reaches
                // zero stays there for as long as this mode lasts.
                return; // Skip the rest of the logic and end the tick here
            }

            if (strategy == Strategy.Wander)
            {
                // A kick begun before or during the wander is finished first, and the wander timer
                // does not run meanwhile.
                if (this.currentKickState != KickState.None)
                {
                    if (this.currentKickState == KickState.None)
                    {
                        this.currentKickState = KickState.PreparingToKick;
                    }
                    HandleKickState();
                    return;
                }
                // Reaching the wander point early picks another one, so the bot keeps moving until
                // wanderDuration runs out.
                if (Vector3.Distance(player.transform.position, targetPos) < veryCloseThreshold)
                {
                    this.SetRandomPosAsNewTarget();
                }
                UpdateJoystickDirBasedOnTarget();

                // Decrement the wanderDuration timer
                wanderDuration -= TimeData.TickRate;

                // Check if the wanderDuration time has elapsed
                if (wanderDuration <= 0f && strategy == Strategy.Wander)
                {
                    // Ending the wander also clears hasSetRandomPos, so HandleTargetType may start
                    // a new one.
                    this.wanderAfterKick = false;
                    strategy = Strategy.Attack;
                    hasSetRandomPos = false;
                }
                return; // Skip the rest of the logic and end the tick here
            }

            // Both hazard rolls happen only while no kick is running. If the pink roll fails, or
            // the bot is not cursed, the meter is refilled and a full cooldown must pass again;
            // for example, pinkProbability 0.8 gives a cursed bot an 80% chance at each expiry.
            if (this.currentKickState == KickState.None && pinkCooldownMeter <= 0f)
            {
                if (Random.value <= pinkProbability && botJinxState == BotJinxState.Jinxed)
                {
                    this.Pinkball();
                }
                else
                {
                    pinkCooldownMeter = pinkCooldownMax; // Reset timer
                }
            }

            // A successful roll starts the wander on this tick, but the tick carries on; the
            // Wander branch takes over from the next full tick.
            if (this.currentKickState == KickState.None && wanderCooldownMeter <= 0f)
            {
                if (Random.value <= wanderProbability)
                {
                    this.Wander();
                    Debug.Log("Entered Wander Because of Wander Hazard");
                }
                else
                {
                    wanderCooldownMeter = wanderCooldownMax; // Reset timer
                }
            }
            #endregion
            var targetType = TargetType.None;
        
            if (this.currentKickState == KickState.None)
            {
                // A wander starts only on the tick when an exposed player appears after none were
                // visible. While players stay visible, a target is picked on every full tick.
                if (PlayerVisibilityCheck())
                {
                    if (!this.visiblePlayers)
                    {
                        this.visiblePlayers = true;
                        this.tPlayerReload = Random.Range(1.25f, 1.65f);
                        
                        Wander(); 
                        Debug.Log("Entered Wander Because of players not visible");
                    }
                }
                else
                {
                    this.visiblePlayers = false;
                }

                if (this.visiblePlayers)
                {
                    targetType = this.SetNewTargetJinx();
                }
            
                // HandleTargetType still runs with TargetType.None when nobody is visible, and
                // then steers toward the current target or roams.
                this.HandleTargetType(targetType);
                
                this.RollingHandler(targetType);
                // The roll-cancel check applies only while rolling toward a player;
                // prematureEndRoll decides whether to press.
                if (targetType == TargetType.Player && player.CurrentState() == PlayerState.Ball)
                {
                    this.prematureEndRoll(this.targetPlayer);
                }
            }

            if (this.botJinxState == BotJinxState.Jinxed)
            {
                // Parsed as running kick OR (near target AND cooldown out AND not on a secondary
                // target), so a running kick always continues here.
                if (this.currentKickState != KickState.None || Vector3.Distance(player.transform.position, targetPos)
                    <closeForKickThreshold && timeSinceKickForKick <= 0f && !this.isTargetingSecondaryTarget)
                {
                    // Kick the target player
                    if (this.currentKickState == KickState.None)
                    {
                        this.currentKickState = KickState.PreparingToKick;
                    }
                    Debug.Log("Line 486");
                    HandleKickState();
                    return; // Skip the rest of the logic and end the tick here
                }

                // Very close to the target, the cursed bot kicks even while the cooldown runs.
                if (Vector3.Distance(player.transform.position, targetPos) < veryCloseThreshold)
                {
                    if (this.currentKickState == KickState.None)
                    {
                        this.currentKickState = KickState.PreparingToKick;
                    }
                    Debug.Log("Line 501");
                    HandleKickState();
                    return;
                }
            }


            if (this.botJinxState == BotJinxState.Other)
            {
                var players = this.aiController.GetPlayersOnStage();
                
                // Target the cursed player
                this.targetPlayer = this.GetCursedPlayer();
                
                // Defensive kick: within closeForKickThreshold of the cursed player and with at
                // most 0.2 s of defence cooldown left, the bot points its joystick at that player
                // and advances the kick.
                if (this.targetPlayer != null)
                {
                    // Kick the cursed player away when it gets close
                    if (Vector3.Distance(player.transform.position, targetPlayer.transform.position) <
                        closeForKickThreshold && this.timeSinceKickDefense<=0.2)
                    {
                        if (this.currentKickState == KickState.None)
                        {
                            this.currentKickState = KickState.PreparingToKick;
                        }
                        Debug.Log("Line 553");
                        Vector3 directionToTarget = targetPlayer.transform.position - player.transform.position;
                        Vector2 normalizedDirection = new Vector2(directionToTarget.x, directionToTarget.z).normalized;
                        this.aiController.GiveJoystickInput(normalizedDirection);
                        HandleKickState();
                        return;
                    }
                }

                // A kick started earlier keeps priority over fleeing.
                if (this.currentKickState != KickState.None)
                {
                    if (this.currentKickState == KickState.None)
                    {
                        this.currentKickState = KickState.PreparingToKick;
                    }
                    HandleKickState();
                    return; // Skip the rest of the logic and end the tick here
                }

                // Reaching the flee point (under 1.5 away) swaps to the other point of the pair,
                // and the adaptive point comes first. The check below runs in the same tick, so if
                // the adaptive point is also within 1.5, the plain one replaces it at once.
                if (Vector3.Distance(player.transform.position, targetPos) < 1.5f && this.currentKickState ==
                    KickState.None && secondary == false)
                {
                    // The noise offset is rolled once per adaptive-point/plain-point cycle. The
                    // shouldGenerateNoise flag is reset only after the second point, so both
                    // points share the same noise.
                    if (shouldGenerateNoise)
                    {
                        randomNoiseVector = GenerateRandomVector(3.0f, 5.0f);
                        shouldGenerateNoise = false;
                    }

                    targetPos = FleePositionAdaptive();
                    secondary = true;
                }

                if (Vector3.Distance(player.transform.position, targetPos) < 1.5f && this.currentKickState ==
                    KickState.None && secondary == true)
                {
                    // secondary is still true during this call, so FleePosition returns its
                    // halved, noise-shifted variant; secondary only turns false afterwards.
                    targetPos = FleePosition();
                    secondary = false;
                    // For next time we get there
                    shouldGenerateNoise = true;
                }
                
                
                
            }
            //Always Move Back to Normal Play Mode
            if (this.currentKickState != KickState.None)
            {
                if (this.currentKickState == KickState.None)
                {
                    this.currentKickState = KickState.PreparingToKick;
                }
                HandleKickState();
                return; // Skip the rest of the logic and end the tick here
            }

            // Only ticks that get here with no kick running steer toward targetPos and refill
            // cooldowns.
            UpdateJoystickDirBasedOnTarget();

            // Each timer that has run out is refilled here. The checks above read the timers
            // before this point, so a gate is open for one full tick and then shut for its refresh
            // time; for example, refreshRateRoll 0.5 with a TickRate of 0.1 gives roughly one roll
            // chance every five full ticks.
            if (tStandUp <= 0f)
            {
                tStandUp = refreshRateStandUp;
            }

            if (tRoll <= 0f)
            {
                tRoll = refreshRateRoll;
            }

            // This also refills a hazard meter after a successful roll, so its next countdown
            // starts once that mode ends.
            if (wanderCooldownMeter <= 0f)
            {
                wanderCooldownMeter = wanderCooldownMax; 
            }

            if (pinkCooldownMeter <= 0f)
            {
                pinkCooldownMeter = pinkCooldownMax;
            }
        
            if (timeSinceKickForKick <= 0)
            {
                timeSinceKickForKick = refreshRateKick;
            }
            if (timeSinceKickDefense <= 0)
            {
                timeSinceKickDefense = refreshRateKickDefense;
            }
        }
        
        
        // Function to chose next target for the AI
        
        private TargetType SetNewTargetJinx()
        {
            // Sets targetPos from the curse state and reports what kind of target it is: a random
            // stage point (None), a random grounded rival's current position (Player), or a flee
            // point (Hide). OnStateChange also calls it and ignores the result.
            switch (this.botJinxState)
            {
                case BotJinxState.None:
                {
                    this.SetRandomPosAsNewTarget();
                    return TargetType.None;
                }
                case BotJinxState.Jinxed:
                {
                    // Find the best player to jinx
                    var players = this.aiController.GetPlayersOnStage();
                    this.targetPlayer = this.SelectBestPlayer(players);
                    // With no other player grounded, it roams as when nobody is cursed.
                    if (this.targetPlayer == null)
                    {
                        this.SetRandomPosAsNewTarget();
                        return TargetType.None;
                    }
                    this.targetPos = this.targetPlayer.transform.position;
                    return TargetType.Player;
                }
                // Called on every full tick while a player is visible, so in this state targetPos
                // is recomputed from current positions each time.
                case BotJinxState.Other:
                {
                    this.targetPos = this.FleePosition();
                    return TargetType.Hide;
                }
                default:
                {
                    this.SetRandomPosAsNewTarget();
                    return TargetType.None;
                }
            }

        }
        
        
        /// <summary>
        /// Returns a random XZ offset whose length lies between the bounds, with a fixed y of 0.5.
        /// The direction is normalized from a point in a square, so diagonal directions come up
        /// somewhat more often than axis directions.
        /// </summary>
        Vector3 GenerateRandomVector(float min_magnitude, float max_magnitude)
        {
            // Generate random x and z components
            float randomX = UnityEngine.Random.Range(-1f, 1f);
            float randomZ = UnityEngine.Random.Range(-1f, 1f);

            // Create a random vector
            Vector3 randomDirection = new Vector3(randomX, 0, randomZ);
    
            // Normalize it to get a unit vector
            randomDirection.Normalize();
    
            // Generate a random magnitude between min_magnitude and max_magnitude
            float randomMagnitude = UnityEngine.Random.Range(min_magnitude, max_magnitude);
    
            // Scale the unit vector by the random magnitude
            randomDirection *= randomMagnitude;
    
            // Set Y component to 0.5
            return new Vector3(randomDirection.x, 0.5f, randomDirection.z);
        }
        
        /// <summary>
        /// Returns true when the bot is within 0.5 of any of the four arena edges taken in
        /// Initialize. Each distance changes only one axis, so at height 0 it is just the gap to
        /// that edge; for example, x 4.7 with maxX 5 gives 0.3 and true. Any height of the bot adds
        /// to every distance.
        /// </summary>
        bool CloseToBorder()
        {
            Vector3 topLeft = new Vector3(minX, 0.0f, player.transform.position.z);
            Vector3 bottomRight = new Vector3(maxX, 0.0f, player.transform.position.z);
            Vector3 bottom = new Vector3(player.transform.position.x, 0.0f, maxZ);
            Vector3 top = new Vector3(player.transform.position.x, 0.0f,minZ);
            
            // Calculate the distance of the player's position from the target position
            float distanceToMinX = Vector3.Distance(player.transform.position, topLeft);
            float distanceToMaxX = Vector3.Distance(player.transform.position, bottomRight);
            float distanceToMaxZ = Vector3.Distance(player.transform.position, bottom);
            float distanceToMinZ = Vector3.Distance(player.transform.position, top);
            // Define a threshold value for "close enough" positions
            float closeEnoughThreshold = 0.5f; // Adjust this value as needed

            // Check if the player is close to reaching the target position
            return distanceToMinX < closeEnoughThreshold || distanceToMaxX<closeEnoughThreshold||distanceToMaxZ<closeEnoughThreshold||distanceToMinZ<closeEnoughThreshold;
        }
        
        /// <summary>
        /// Predicts the other player one velocity step ahead and reports whether that brings it
        /// nearer. A zero velocity, or a pass that keeps the distance unchanged, gives false.
        /// </summary>
        private bool isMovingTowardsMe(PlayerItem otherPlayer)
        {
            // Update the position and velocity
            Vector3 newPosition = otherPlayer.transform.position + otherPlayer.playerController.GetTheoriticalVelocity();
            // Calculate the distance of the player's position from the target position
            float distanceToTheoreticalPos = Vector3.Distance(player.transform.position, newPosition);

            float distanceToPos = Vector3.Distance(player.transform.position, otherPlayer.transform.position);

            return distanceToTheoreticalPos < distanceToPos;
        }
        /// <summary>
        /// Flee point: the unit vector from the cursed player to the bot, minus a unit vector
        /// toward each approaching player, plus 1.4 times the unit vector toward the world origin
        /// when near an edge, all scaled by distanceMultiplier. The result is used as a world
        /// position, not added to the bot's position: a bot at (3,0,0), the cursed player at
        /// (0,0,0), nobody approaching and no edge nearby give (7,0,0).
        /// </summary>
        private Vector3 FleePosition()
        {
            List<PlayerItem> otherPlayers = this.aiController.GetPlayersOnStage();
            // With no players listed, a random stage point is used. Otherwise GetCursedPlayer must
            // not be null, which holds when Tick calls this in the Other state.
            if (otherPlayers.Count > 0)
            {
                
                // Assigning the position of the jinx player as the target to flee.
                Vector3 targetToFlee = this.GetCursedPlayer().transform.position;

                Vector3 fleeVector = (player.transform.position - targetToFlee).normalized;

                // just flee from player if he is moving towards us + walls
                foreach (PlayerItem p in otherPlayers)
                {
                    // The sum is not renormalized, so several approaching players change the
                    // vector's length before scaling.
                    if(isMovingTowardsMe(p))
                    {
                        Vector3 meToOtherPlayer = (p.transform.position - player.transform.position).normalized;
                        fleeVector = fleeVector - meToOtherPlayer;
                    }
                }
                
                if (CloseToBorder())
                {
                    Vector3 dirToArena = (-player.transform.position).normalized;
                    float repelling_factor = 1.4f;
                    fleeVector = fleeVector + repelling_factor * dirToArena;
                } 
                
                // For the second point of a flee pair the distance is halved and the stored noise
                // added; for example, (1,0,0) with multiplier 7 and noise (0,0.5,4) gives
                // (3.5,0.5,4).
                if (secondary)
                {
                    
                    return fleeVector * distanceMultiplier/2 + randomNoiseVector;
                }

                return fleeVector * distanceMultiplier;
            }
            return this.aiController.GetRandomStagePos();
        }
        
        /// <summary>
        /// Variant used for the first point of each flee pair: an approaching cursed player pushes
        /// three times as hard, the edge push is 1.2, and the result is always halved and shifted
        /// by randomNoiseVector. A bot at (2,0,0) with the cursed player at (0,0,0) closing in
        /// gives (1,0,0) + 3·(1,0,0) = (4,0,0), then (14,0,0) plus noise.
        /// </summary>
        private Vector3 FleePositionAdaptive()
        {
            List<PlayerItem> otherPlayers = this.aiController.GetPlayersOnStage();
            if (otherPlayers.Count > 0)
            {
                
                // Assigning the position of the jinx player as the target to flee.
                Vector3 targetToFlee = this.GetCursedPlayer().transform.position;

                Vector3 fleeVector = (player.transform.position - targetToFlee).normalized;

                // just flee from player if he is moving towards us + walls
                foreach (PlayerItem p in otherPlayers)
                {
                    if (isMovingTowardsMe(p))
                    {
                        Vector3 meToOtherPlayer = (p.transform.position - player.transform.position).normalized;
                        
                        // Bigger push away if the player is the cursed one
                        if (p == this.GetCursedPlayer())
                        {
                            float repelling_factor = 3.0f;
                            fleeVector = fleeVector -  repelling_factor*meToOtherPlayer;
                            // continue skips the ordinary push, so the cursed player is not
                            // subtracted a second time.
                            continue;
                        }
                        fleeVector = fleeVector - meToOtherPlayer;
                    }
                }
                
                if (CloseToBorder())
                {
                    Vector3 dirToArena = (-player.transform.position).normalized;
                    float repelling_factor = 1.2f;
                    fleeVector = fleeVector + repelling_factor * dirToArena;
                } 
                
                return fleeVector * distanceMultiplier / 2 + randomNoiseVector;
            }
            return this.aiController.GetRandomStagePos();
        }
        /// <summary>
        /// Kick steps for pink-ball mode: press, aim for aimTimeAfterKick while Tick keeps steering
        /// to the spot behind the ball, then release and return to None with no follow-up wander,
        /// so PinkBall mode carries on. Each call performs one step.
        /// </summary>
        private void HandleKickStateForBall()
        {
            switch (this.currentKickState)
            {
                case KickState.None:
                    return;
                case KickState.PreparingToKick:
                    Vector3 directionToTarget = targetPlayer.transform.position - player.transform.position;
                    Vector2 normalizedDirection = new Vector2(directionToTarget.x, directionToTarget.z).normalized;
                    this.aiController.PressKick();
                    previousKickState = currentKickState;
                    currentKickState = KickState.Aim;
                    // Blocks the Hide roll presses for one second after the press.
                    timeSinceLastKickForRoll = 1f;
                    timeLeftToAim = this.aimTimeAfterKick; // Set time left to aim after kick
                    return;
                case KickState.Aim:
                    // Balances the decrement at the top of Tick, so the kick cooldown does not
                    // drain while aiming.
                    timeSinceKickForKick += TimeData.TickRate;
                    timeLeftToAim -= TimeData.TickRate; // Decrease time left to aim
                    if (timeLeftToAim <= 0f)
                    {
                        previousKickState = currentKickState;
                        currentKickState = KickState.Release;
                        timeSinceLastKickForRoll = 1f;
                        return;
                    }
                    break;
                case KickState.Release:
                    this.aiController.ReleaseKick();
                    
                    currentKickState = KickState.None;

                    break;
            }
        }
        /// <summary>
        /// Presses roll while in ball state when the target is on a crossing course: velocities of
        /// opposite sign on x with the target within 1.5 on z, or the same test for z with x.
        /// Distance along the shared axis is not checked, and a zero velocity never counts as
        /// opposite. Example: bot at (0,0,0) moving +x and target at (9,0,1) moving -x leave a z
        /// gap of 1, so roll is pressed.
        /// </summary>
        private void prematureEndRoll(PlayerItem targetPlayer)
        {
            float playerVelX = targetPlayer.playerController.GetTheoriticalVelocity().x;
            float playerVelZ = targetPlayer.playerController.GetTheoriticalVelocity().z;

            float playerPosX = targetPlayer.transform.position.x;
            float playerPosZ = targetPlayer.transform.position.z;
            
            float myVelX = player.playerController.GetTheoriticalVelocity().x;
            float myVelZ = player.playerController.GetTheoriticalVelocity().z;
            
             
            float myPosX = player.transform.position.x;
            float myPosZ = player.transform.position.z;

            float triggerRadius = 1.5f;
            float maxDifferenceOfAxis = 1.5f;
            
            bool oppositeVelocityAxis = (playerVelX > 0.0f && myVelX < 0.0f) || (playerVelX < 0.0f && myVelX > 0.0f);

            bool oppositeVelocityAxisZ = (playerVelZ > 0.0f && myVelZ < 0.0f) || (playerVelZ < 0.0f && myVelZ > 0.0f);
            
            // Check if close on z so he will hit us
            if (oppositeVelocityAxis && playerPosZ < myPosZ + maxDifferenceOfAxis && playerPosZ > myPosZ - maxDifferenceOfAxis)
            {
                this.aiController.QuickPressRoll();
                return;
            }
            
            if (oppositeVelocityAxisZ && playerPosX < myPosX + triggerRadius && playerPosX > myPosX - triggerRadius)
            {
                this.aiController.QuickPressRoll();
            }
            
        }
        /// <summary>
        /// Returns true as soon as any listed player is above height 0 and not invincible. An empty
        /// list, or only grounded or invincible players, gives false.
        /// </summary>
        private bool PlayerVisibilityCheck()
        {
            List<PlayerItem> players = this.aiController.GetPlayersOnStage();
            if (players.Count > 0)
            {
                foreach (PlayerItem p in players)
                {
                    if (p.transform.position.y > 0)
                    {
                        if (!p.IsInvincible())
                            return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Decides roll presses from the target kind, posture and distance, and does nothing when
        /// nobody is cursed. The first matching branch wins even if its inner timer check then
        /// fails, so later branches are not tried. Example: a Hide target 3 away while standing
        /// rolls once tRoll and the post-kick lock are out; a Hide target 2 away while in ball
        /// state stands up.
        /// </summary>
        private void RollingHandler(TargetType targetType)
        {
            if (this.botJinxState == BotJinxState.None)
            {
                return;
            }
            // With no target while in ball state, the bot stands up on the stand-up timer alone
            // and ignores the post-kick lock.
            if (targetType == TargetType.None && player.CurrentState() == PlayerState.Ball&&tStandUp<=0)
            {
                aiController.QuickPressRoll();
                isRolling = false;
            }
            
            
            else if (targetType == TargetType.Hide && player.CurrentState() != PlayerState.Ball &&
                     Vector3.Distance(player.transform.position, this.targetPos) >= distanceToRoll)
            {
                if (tRoll <=0f && this.timeSinceLastKickForRoll<=0f)
                {
                    this.aiController.QuickPressRoll();
                    this.isRolling = true;
                }
            }
            
            else if (targetType == TargetType.Hide && player.CurrentState() == PlayerState.Ball &&
                     Vector3.Distance(player.transform.position, this.targetPos) <= distanceToStandUp)
            {
                if (tRoll <=0f && this.timeSinceLastKickForRoll<=0f)
                {
                    this.aiController.QuickPressRoll();
                    this.isRolling = false;
                }
            }

            else if (targetType == TargetType.None)
            {
                                
            }
            else if (player.CurrentState() != PlayerState.Ball &&
                     Vector3.Distance(player.transform.position, targetPos) >= distanceToRoll)
            {
                // Chasing any other target kind: the bot rolls when far enough away, and the
                // post-kick lock is not checked here.
                if (tRoll <=0f)
                {
                    this.aiController.QuickPressRoll();
                    this.isRolling = true;
                }
                
            } else if (Random.value <= 0.15f && player.CurrentState() == PlayerState.Ball &&
                       Vector3.Distance(player.transform.position, targetPos) < distanceToStandUp &&tStandUp<=0f)
            {
                // Close to a non-Hide target while in ball state, there is a 15% chance per full
                // tick to stand up, so the moment varies.
                this.aiController.QuickPressRoll();
            }
        }

        /// <summary>
        /// Steers for ball and player targets and does nothing for Idol and Spike. For None it
        /// either steers (Other state) or roams: it starts one wander per idle stretch when nobody
        /// is cursed, and picks a new random point once within 2 of the old one.
        /// </summary>
        private void HandleTargetType(TargetType targetType)
        {
            switch (targetType)
            {
                case TargetType.Ball:
                    UpdateJoystickDirBasedOnTarget();
                    break;
                case TargetType.Player:
                    UpdateJoystickDirBasedOnTarget();
                    break;
                case TargetType.Idol:
                    break;
                case TargetType.Spike:
                    break;
                case TargetType.None:
                {
                    if (botJinxState == BotJinxState.Other)
                    {
                        UpdateJoystickDirBasedOnTarget();
                        break;
                    }
                    if (!this.hasSetRandomPos && this.botJinxState == BotJinxState.None)
                    {
                        Wander();
                        Debug.Log("Entered Wander Because of HandleTargetType");
                        this.hasSetRandomPos = true;
                    }

                    if (Vector3.Distance(this.targetPos, player.transform.position) <2f)
                    {
                        SetRandomPosAsNewTarget();
                    }
                    UpdateJoystickDirBasedOnTarget();
                    
                    break;
                }
            }
        }
        
        /// <summary>
        /// When a ball leaves play, the bot takes a fresh random point and updates its steering
        /// immediately.
        /// </summary>
        public override void OnBallRemoved()
        {
            SetRandomPosAsNewTarget();
            UpdateJoystickDirBasedOnTarget();
        }

        /// <summary>
        /// Player kick sequence: press, then aim at targetPlayer for aimTimeAfterKick, then
        /// release, followed by a short post-kick wander. If no ball is held during aim, the bot
        /// releases at once and wanders; with no target player it goes on to the release. Each
        /// step runs on a separate tick.
        /// </summary>
        private void HandleKickState()
        {
            switch (this.currentKickState)
            {
                case KickState.None:
                    return;
                case KickState.PreparingToKick:
                    this.aiController.PressKick();
                    previousKickState = currentKickState;
                    currentKickState = KickState.Aim;
                    timeSinceLastKickForRoll = 1f;
                    timeLeftToAim = this.aimTimeAfterKick; // Set time left to aim after kick
                    return;
                case KickState.Aim:
                    // currentBallHit being null ends the kick in this same step and skips the
                    // Release state.
                    if (player.playerKick.currentBallHit == null)
                    {
                        this.aiController.ReleaseKick();
                        
                        // The post-kick wander is set directly rather than through Wander, so it
                        // applies even when this bot is cursed. It lasts minBoundForRelease to
                        // maxBoundForRelease seconds, 0.3 to 0.6 by default.
                        this.SetRandomPosAsNewTarget();
                        this.wanderAfterKick = true;
                        strategy = Strategy.Wander;
                        Debug.Log("Entered Wander Because of Kickstate.aim");
                        wanderDuration = Random.Range(minBoundForRelease, maxBoundForRelease);
                        currentKickState = KickState.None;
                        timeSinceLastKickForRoll = 1f;
                        break;
                    }
                    // Same cooldown balancing as the ball variant: the addition cancels the
                    // decrement at the top of Tick.
                    timeSinceKickForKick += TimeData.TickRate;
                    timeLeftToAim -= TimeData.TickRate; // Decrease time left to aim
                    // During aim, the joystick gets the flat direction to the target, recomputed
                    // every step so a moving target is tracked.
                    if (timeLeftToAim > 0f && targetPlayer != null)
                    {
                        Vector3 directionToTarget = targetPlayer.transform.position - player.transform.position;
                        Vector2 normalizedDirection = new Vector2(directionToTarget.x, directionToTarget.z).normalized;
                        this.aiController.GiveJoystickInput(normalizedDirection);
                        
                    }
                    else
                    {
                        previousKickState = currentKickState;
                        currentKickState = KickState.Release;
                        timeSinceLastKickForRoll = 1f;
                    }
                  
                    break;

                // The next full tick runs the Wander branch, which waits out wanderDuration before
                // returning to Attack.
                case KickState.Release:
                    this.aiController.ReleaseKick();
                    
                    this.SetRandomPosAsNewTarget();
                    this.wanderAfterKick = true;
                    strategy = Strategy.Wander;
                    Debug.Log("Entered Wander Because of Kickstate.Release");
                    wanderDuration = Random.Range(minBoundForRelease, maxBoundForRelease);
                    currentKickState = KickState.None;
                    
                    break;
            }
        }

        /// <summary>
        /// In the Other state this returns the cursed player; otherwise it returns a random
        /// grounded rival from the level manager's full list, or null if there is none.
        /// </summary>
        public PlayerItem SelectBestPlayer(List<PlayerItem> otherPlayers)
        {
            if (this.botJinxState == BotJinxState.Other)
            {
                return this.GetCursedPlayer();
            }

            return this.GetRandomPlayer();
        }

        /// <summary>
        /// Feeds the flattened, normalized direction to targetPos to the joystick. If the bot
        /// stands on targetPos in x and z, the normalized vector is zero, so the input is zero.
        /// </summary>
        public void UpdateJoystickDirBasedOnTarget()
        {
            Vector3 directionToTarget = targetPos - player.transform.position;
            Vector2 normalizedDirection = new Vector2(directionToTarget.x, directionToTarget.z).normalized;
            this.aiController.GiveJoystickInput(normalizedDirection);
        }

        /// <summary>
        /// Steers toward the first hole in the list; with no holes, no input is given.
        /// </summary>
        public void UpdateJoystickDirBasedOnHole()
        {
            var holes = this.aiController.GetYourActiveHoles();
            if (holes.Count > 0)
            {
                Vector3 directionToTarget = holes[0].transform.position - player.transform.position;
                Vector2 normalizedDirection = new Vector2(directionToTarget.x, directionToTarget.z).normalized;
                this.aiController.GiveJoystickInput(normalizedDirection);
            }
        }

        /// <summary>
        /// ContextMenu also lets this run from the component's menu in the inspector.
        /// </summary>
        [ContextMenu("GetRandomPosOnStage")]
        public void SetRandomPosAsNewTarget()
        {
            this.targetPos = this.aiController.GetRandomStagePos();
        }

        /// <summary>
        /// Returns the nearest grounded player other than this bot, or null if there is none. The
        /// starting 1000 is replaced by the first candidate's distance, so it sets no range limit.
        /// </summary>
        public PlayerItem GetClosestPlayer()
        {
            var players = SingletonMB<LevelManagerServer>.Instance.PlayersItem;
            PlayerItem closestPlayer = null;
            float closestDistance = 1000;
            for (int i = 0; i < players.Count; i++)
            {
                if (player != players[i] && players[i].ItemController.Grounded)
                {
                    if (closestPlayer == null)
                    {
                        closestPlayer = players[i];
                        closestDistance = Vector3.Distance(players[i].transform.position, player.transform.position);
                    }
                    else if (closestPlayer != null && Vector3.Distance(players[i].transform.position,
                                 player.transform.position) <
                             closestDistance)
                    {
                        closestDistance = Vector3.Distance(players[i].transform.position, player.transform.position);
                        closestPlayer = players[i];
                    }
                }
            }

            return closestPlayer;
        }

        /// <summary>
        /// Picks uniformly among grounded players other than this bot. Random.Range with int
        /// arguments excludes the upper bound, so the index stays inside the list.
        /// </summary>
        public PlayerItem GetRandomPlayer()
        {
            var players = SingletonMB<LevelManagerServer>.Instance.PlayersItem;
            List<PlayerItem> eligiblePlayers = new List<PlayerItem>();

            // Filter eligible players based on the conditions
            for (int i = 0; i < players.Count; i++)
            {
                if (player != players[i] && players[i].ItemController.Grounded)
                {
                    eligiblePlayers.Add(players[i]);
                }
            }

            // If no eligible players found, return null
            if (eligiblePlayers.Count == 0)
            {
                return null;
            }

            // Generate a random index to select a random eligible player
            int randomIndex = Random.Range(0, eligiblePlayers.Count);

            // Return the randomly selected eligible player
            return eligiblePlayers[randomIndex];
        }

        /// <summary>
        /// On entering the Idol state after a kick windup, a ball state or an impact, the bot
        /// re-picks its target, steers to it and drops any kick step, so a half-done kick is not
        /// resumed.
        /// </summary>
        protected override void OnStateChange()
        {
            PlayerState currentState = player.CurrentState();
            PlayerState prevState = player.PreviousState();
            if (currentState == PlayerState.Idol)
            {
                if (prevState == PlayerState.KickWindup || prevState == PlayerState.Ball || shouldStandUp)
                {
                    this.SetNewTargetJinx();
                    UpdateJoystickDirBasedOnTarget();
                    shouldRoll = true;
                    shouldStandUp = false;
                    currentKickState = KickState.None;
                }
            }
        }

        /// <summary>
        /// Unity calls this when the component is enabled; it re-arms shouldRoll through Reset.
        /// </summary>
        public void OnEnable()
        {
            this.Reset();
        }
    }
}
