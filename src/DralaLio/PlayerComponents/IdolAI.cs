/*
 * Drives a bot in the idol mode from fixed-rate ticks. Each full Tick counts down its timers and
 * refreshes whether the idol is free, held by this bot or held by someone else. It then either
 * follows a timed strategy (spike ball, pink ball or wander) or falls into the default path, which
 * picks a target from the idol state. Every path ends by writing targetPos, which
 * UpdateJoystickDirBasedOnTarget turns into joystick input. Kicks advance one step per call
 * through HandleKickState or HandleKickStateForSpike, which share currentKickState. Initialize
 * must run before Tick, because it sets the idol reference, the stage bounds and the cooldown
 * meters.
 */
using DralaLio.Props;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DralaLio.PlayerComponents
{
    public class IdolAI : AIBrain
    {

        #region Idol Functions

        /// <summary>
        /// Initialize overwrites this serialized reference with the IdolServer found in the scene,
        /// so an Inspector assignment does not survive initialization.
        /// </summary>
        [SerializeField] private IdolServer idol;
        /// <summary>
        /// Cached copy of the three-way idol classification. Only updateBotIdolState writes it,
        /// once per full tick, and target selection, rolling, kick triggers and strategy rolls all
        /// read it later in that same tick.
        /// </summary>
        private BotIdolState botIdolState;
        public bool IsIdolPicked()
        {
            return idol.GetIdolState() == IdolServer.IdolState.Picked;
        }
        public Vector3 GetIdolPos()
        {
            return idol.transform.position;
        }
        public PlayerItem GetIdolHolder()
        {
            return idol.currentHolder;
        }
        /// <summary>
        /// Sorts the idol into three states. If nobody has picked it up, it is Free. If its holder
        /// is this bot's own PlayerItem (reference comparison), it is Holding. If anyone else holds
        /// it, it is Stolen.
        /// </summary>
        public void updateBotIdolState()
        {
            if (!IsIdolPicked())
            {
                botIdolState = BotIdolState.Free;

            }
            else if (GetIdolHolder() == player)
            {
                botIdolState = BotIdolState.Holding;
            }
            else
            {
                botIdolState = BotIdolState.Stolen;
            }
        }


        #endregion

        public int difficultyLevel;
        #region Shared Fields

        public int tickCount;
        public bool shouldRoll;
        /// <summary>
        /// Set by OnImpact. OnStateChange reads it to re-target once the player returns to the None
        /// state, then clears it.
        /// </summary>
        public bool shouldStandUp;
        /// <summary>
        /// World-space point the bot steers toward. The strategy branches, SetNewTargetIdol, the
        /// escape helpers and SetRandomPosAsNewTarget all overwrite it, and
        /// UpdateJoystickDirBasedOnTarget reads it.
        /// </summary>
        public Vector3 targetPos;
        public PlayerItem targetPlayer;
        public bool isTargetingSecondaryTarget;

        /// <summary>
        /// One-shot guard so that a None target starts a wander only once. The guard is cleared
        /// when a wander ends by timeout in Tick.
        /// </summary>
        private bool hasSetRandomPos;
        /// <summary>
        /// Makes the escape noise vector get drawn only on the first of each pair of escape points
        /// (see the free-idol branch of Tick).
        /// </summary>
        private bool shouldGenerateNoise = true;

        /// <summary>
        /// Tick gives Spike, PinkBall and Wander their own branches. Any other value, including the
        /// enum's default before anything is assigned, takes the default path.
        /// </summary>
        private Strategy strategy;
        private KickState previousKickState;
        /// <summary>
        /// Kick step machine: None, then PreparingToKick (press), then Aim, then Release. Each
        /// HandleKickState call advances it at most one step.
        /// </summary>
        private KickState currentKickState;
        private float timeSinceLastKick;
        private BallComponent.BallItem targetSpikeBall;
        private BallComponent.BallItem targetPinkBall;
        /// <summary>
        /// Seconds of aiming left after the kick press. It is loaded from aimTimeAfterKick and
        /// counted down only in the Aim step.
        /// </summary>
        private float timeLeftToAim = 0;
        /// <summary>
        /// Countdown despite its name. While it is above zero, reaching closeForKickThreshold does
        /// not start a kick. In the Aim step it gains one TickRate for each TickRate Tick removes,
        /// so it holds steady while aiming.
        /// </summary>
        private float timeSinceKickForKick;
        [Tooltip("degrees of randomness when aiming")]
        public float randomness;
        [Tooltip("refresh rate of the roll input in seconds")]
        public float refreshRateRoll;
        [Tooltip("refresh rate of the standUp input in seconds")]
        public float refreshRateStandUp;
        /// <summary>
        /// Roll and stand-up gates. When they reach zero, the end of a full tick re-arms them to
        /// the refresh rates. With refreshRateRoll 0.5 and a 0.1 s tick, tRoll is at or below zero
        /// on about one tick in five, and only then can a roll be started.
        /// </summary>
        float tRoll = 0;
        float tStandUp = 0;
        /// <summary>
        /// Last hole chosen by GetOptimalDirToShoot.
        /// </summary>
        Vector3 targetHole;
        int roll_cooldown = 0;
        /// <summary>
        /// Edge detector. It becomes true on the first tick any player is visible, which triggers a
        /// one-time wander, and false when none are visible.
        /// </summary>
        bool visiblePlayers;
        /// <summary>
        /// Set to 1 on kick transitions. While it stays above zero, RollingHandler will not start a
        /// new roll.
        /// </summary>
        float timeSinceLastKickForRoll;
        bool isRolling;
        public float refreshRateKick;
        /// <summary>
        /// Seconds spent in the Aim step before Release.
        /// </summary>
        [SerializeField] private float aimTimeAfterKick = 1f;
        #endregion

        #region Variables to define behaviours

        public float spikeTargetProbability = 0.2f;
        //Close to ball distance
        private float veryCloseThreshold;

        float wanderDelayForRelease;

        //Reload time of player list
        float tPlayerReload;

        bool secondary;
        private bool wandering;


        #endregion


        /// <summary>
        /// True while the wander was started by a finished kick rather than by the random wander
        /// roll. It is cleared when the wander times out.
        /// </summary>
        public bool wanderAfterKick;
        public float wanderDuration;
        public Vector3 wanderTarget;

        /// <summary>
        /// Seconds until the next spike, pink or wander roll. Each meter counts down only while the
        /// bot is not already in that strategy, and it is re-armed to its max once it reaches zero.
        /// </summary>
        public float spikeCooldownMeter;
        public float pinkCooldownMeter;
        float wanderCooldownMeter;
        float annoyCooldownMeter;
        float spikeDuration;
        float pinkDuration;

        /// <summary>
        /// Stage extents on X and Z, copied from the controller's bounds in Initialize.
        /// CloseToBorder uses them.
        /// </summary>
        public float minX;
        public float maxX;
        public float minZ;
        public float maxZ;

        /// <summary>
        /// Distance from targetPos inside which a kick may start, provided the kick countdown has
        /// run out.
        /// </summary>
        public float closeForKickThreshold;

        [Tooltip("Max delay before starting ai behaviour")]
        public float MaxStartDelay;
        /// <summary>
        /// Seconds of idling before Tick does anything. It is drawn from 0 to MaxStartDelay on
        /// Initialize, respawn and movement activation.
        /// </summary>
        private float randomStartDelay;

        [Tooltip("Chance to chose the best target  1 = always chose best target")]
        public float choseBestTargetChance;

        public float spikeLowerBound = 4f;

        public float spikeUpperBound = 6f;

        public float pinkLowerBound = 4f;

        public float pinkUpperBound = 6f;
        /// <summary>
        /// Scales the escape direction into a target point. A direction of (1,0,0) with multiplier
        /// 10 gives a targetPos of (10,0,0), or (5,0,0) plus noise for the adaptive half.
        /// </summary>
        public float distanceMultiplier = 10f;

        /// <summary>
        /// Range for the short wander that follows a kick release in HandleKickState.
        /// </summary>
        float minBoundForRelease = 0.3f;
        float maxBoundForRelease = 0.6f;

        public float wanderLowerBound = 2f;
        public float wanderUpperBound = 3f;
        [SerializeField] public float wanderCooldownMax = 4;
        [SerializeField] public float wanderProbability = 0.3f;
        /// <summary>
        /// Rolling starts when targetPos is at least distanceToRoll away. Standing up becomes
        /// possible inside distanceToStandUp.
        /// </summary>
        public float distanceToRoll = 4f;
        public float distanceToStandUp = 3f;
        public float spikeCooldownMax = 10f;
        public float pinkCooldownMax = 10f;
        public float dotThreshold = 0.8f;
        /// <summary>
        /// Chance that a spike or pink roll succeeds once its cooldown meter hits zero. A failed
        /// roll restarts the meter.
        /// </summary>
        public float spikeProbability = .8f;
        public float pinkProbability = .8f;
        /// <summary>
        /// Offset added to the adaptive escape point. Its Y is fixed at 0.5, and it is redrawn once
        /// per pair of escape points.
        /// </summary>
        private Vector3 randomNoiseVector = Vector3.zero;

        /// <summary>
        /// Sets up per-bot state. It draws random kick thresholds first. InitializeDifficulty also
        /// assigns both thresholds, so whichever of the two runs later decides their values.
        /// </summary>
        public override void Initialize(AIController aiController, AIDifficultyData aIDifficultyData)
        {
            veryCloseThreshold = UnityEngine.Random.Range(2.5f, 2.6f);
            closeForKickThreshold = UnityEngine.Random.Range(2.7f, 2.85f);

            // Runs after the random thresholds are drawn and before the timers are reset.
            base.Initialize(aiController, aIDifficultyData);



            currentKickState = KickState.None;
            shouldRoll = true;
            tRoll = 0;
            tStandUp = 0;

            randomStartDelay = UnityEngine.Random.Range(0, MaxStartDelay);
            wanderCooldownMeter = wanderCooldownMax;
            spikeCooldownMeter = spikeCooldownMax;
            pinkCooldownMeter = pinkCooldownMax;


            // The stage bounds are copied into plain floats so that CloseToBorder can build border
            // points without asking the controller again.
            Bounds bounds = aiController.GetBounds();
            minX = bounds.min.x;
            maxX = bounds.max.x;
            minZ = bounds.min.z;
            maxZ = bounds.max.z;

            // Finds the idol once. Tick calls updateBotIdolState on every full tick, so this
            // reference must exist before the first Tick.
            idol = FindObjectOfType<IdolServer>();
        }

        /// <summary>
        /// Copies every tuning value from the difficulty data, replacing the serialized defaults.
        /// Cooldown meters already running keep their current values until they are next re-armed.
        /// </summary>
        public override void InitializeDifficulty(AIDifficultyData aIDifficultyData)
        {
            randomness = aIDifficultyData.randomness;
            refreshRateRoll = aIDifficultyData.refreshRateRoll;
            refreshRateStandUp = aIDifficultyData.refreshRateStandUp;
            MaxStartDelay = aIDifficultyData.MaxStartDelay;
            choseBestTargetChance = aIDifficultyData.choseBestTargetChance;
            wanderLowerBound = aIDifficultyData.wanderLowerBound;
            wanderUpperBound = aIDifficultyData.wanderUpperBound;
            wanderProbability = aIDifficultyData.wanderProbability;
            wanderCooldownMax = aIDifficultyData.wanderCooldownMax;
            refreshRateKick = aIDifficultyData.refreshRateKick;
            distanceToRoll = aIDifficultyData.distanceToRoll;
            distanceToStandUp = aIDifficultyData.distanceToStandUp;
            dotThreshold = aIDifficultyData.dotThreshold;
            closeForKickThreshold = aIDifficultyData.closeForKickThreshold;
            spikeLowerBound = aIDifficultyData.spikeLowerBound;
            spikeUpperBound = aIDifficultyData.spikeUpperBound;
            spikeCooldownMax = aIDifficultyData.spikeCooldownMax;
            spikeProbability = aIDifficultyData.spikeProbability;
            veryCloseThreshold = aIDifficultyData.veryCloseThreshold;
            minBoundForRelease = aIDifficultyData.minBoundForRelease;
            maxBoundForRelease = aIDifficultyData.maxBoundForRelease;
            pinkCooldownMax = aIDifficultyData.pinkCooldownMax;
            pinkProbability = aIDifficultyData.pinkProbability;
            pinkLowerBound = aIDifficultyData.pinkLowerBound;
            pinkUpperBound = aIDifficultyData.pinkUpperBound;
            distanceMultiplier = aIDifficultyData.distanceMultiplier;
        }

        public override void Reset()
        {
            shouldRoll = true;
        }

        protected override void OnImpact()
        {
            shouldStandUp = true;
        }

        /// <summary>
        /// Resets the same timers and meters as Initialize, but leaves the bounds and the idol
        /// reference alone. After respawning, the bot waits a fresh random start delay and has full
        /// cooldowns.
        /// </summary>
        protected override void OnRespawn()
        {
            currentKickState = KickState.None;
            shouldRoll = true;
            tRoll = 0;
            tStandUp = 0;

            randomStartDelay = UnityEngine.Random.Range(0, MaxStartDelay);
            wanderCooldownMeter = wanderCooldownMax;
            spikeCooldownMeter = spikeCooldownMax;
            pinkCooldownMeter = pinkCooldownMax;
        }

        protected override void OnActivateMovement()
        {
            shouldRoll = true;
            randomStartDelay = UnityEngine.Random.Range(0, MaxStartDelay);
        }

        /// <summary>
        /// Starts a timed wander toward a random stage point. While the strategy is Wander, its
        /// cooldown meter does not run down.
        /// </summary>
        private void Wander()
        {
            SetRandomPosAsNewTarget();
            strategy = Strategy.Wander;
            wanderDuration = UnityEngine.Random.Range(wanderLowerBound, wanderUpperBound);
        }

        /// <summary>
        /// Switches to the spike strategy only if a spike ball exists. Otherwise the strategy stays
        /// unchanged and the end of the tick re-arms the spike cooldown.
        /// </summary>
        private void Spike()
        {
            BallComponent.BallItem ball = GetClosestSpikeBall();
            if (ball != null)
            {
                strategy = Strategy.Spike;
                spikeDuration = UnityEngine.Random.Range(spikeLowerBound, spikeUpperBound);
                targetSpikeBall = ball;
            }
        }

        private void Pinkball()
        {
            BallComponent.BallItem ball = GetClosestPinkBall();
            if (ball != null)
            {
                strategy = Strategy.PinkBall;
                pinkDuration = UnityEngine.Random.Range(pinkLowerBound, pinkUpperBound);
                targetPinkBall = ball;
            }
        }

        /// <summary>
        /// One decision step. When small is true, only the timers advance. Otherwise the bot runs
        /// the branch of the active strategy and returns, or runs the default path, which ends by
        /// re-arming the timers that reached zero.
        /// </summary>
        public override void Tick(bool small = false)
        {
            Debug.DrawLine(transform.position, targetPos, Color.magenta);

            Debug.Log("targetPos: " + targetPos);
            Debug.Log("my position : " + player.transform.position);

            // While the start delay is running, even the timers stay frozen. The whole tick is
            // skipped.
            if (randomStartDelay > 0)
            {
                randomStartDelay -= TimeData.TickRate;
                return;
            }

            if (timeSinceLastKickForRoll > 0)
            {
                timeSinceLastKickForRoll -= TimeData.TickRate;
            }
            if (tRoll > 0)
            {
                tRoll -= TimeData.TickRate;
            }
            if (tStandUp > 0)
            {
                tStandUp -= TimeData.TickRate;
            }
            if (tPlayerReload > 0)
            {
                tPlayerReload -= TimeData.TickRate;
            }
            // Strategy meters pause while their own strategy is active, so a new roll cannot start
            // until that strategy has ended and the meter has run down again.
            if (wanderCooldownMeter > 0 && strategy != Strategy.Wander)
            {
                wanderCooldownMeter -= TimeData.TickRate;

            }
            if (spikeCooldownMeter > 0 && strategy != Strategy.Spike)
            {
                spikeCooldownMeter -= TimeData.TickRate;

            }
            if (pinkCooldownMeter > 0 && strategy != Strategy.PinkBall)
            {
                pinkCooldownMeter -= TimeData.TickRate;

            }
            if (timeSinceKickForKick > 0)
            {
                timeSinceKickForKick -= TimeData.TickRate;
            }


            // A small tick stops here, so timers advance but no input is given.
            if (small)
            {
                return;
            }

            #region default

            // If the bot is slowed while rolling and the stand-up gate is open, a quick roll press
            // ends the roll.
            if (player.BallSpeedState.GetSpeedState() == SpeedState.Slow &&
                player.CurrentState() == PlayerState.RollPress && tStandUp <= 0)
            {
                aiController.QuickPressRoll();
            }
            updateBotIdolState();



            // Spike branch. It returns early, so the end-of-tick re-arming of tRoll, tStandUp and
            // the kick countdown does not happen while spiking.
            if (strategy == Strategy.Spike)
            {
                if (targetSpikeBall == null)
                {
                    strategy = Strategy.Attack;
                    return;
                }
                // A target is picked when none is set yet, so the direction calculation below has one.
                if (targetPlayer == null)
                {
                    targetPlayer = SelectBestPlayer(aiController.GetPlayersOnStage());
                }

                // targetPos lies 1.75 units behind the ball, on the side away from the chosen
                // player. With the ball at (0,0,0) and the player at (4,0,0), targetPos is
                // (-1.75,0,0), so moving forward pushes the ball toward the player.
                Vector3 dirTargetFromBall = (targetPlayer.transform.position - targetSpikeBall.transform.position).normalized;
                float distanceFromBall = 1.75f;
                targetPos = targetSpikeBall.transform.position - dirTargetFromBall * distanceFromBall;

                // go towards target position
                UpdateJoystickDirBasedOnTarget();
                spikeDuration -= TimeData.TickRate;


                // Once a kick has started, it keeps advancing every tick regardless of distance. A
                // new kick starts within closeForKickThreshold once the countdown is over. Within
                // veryCloseThreshold, the else-if path starts one even while the countdown runs.
                if (currentKickState != KickState.None || (Vector3.Distance(player.transform.position, targetPos) < closeForKickThreshold
                    && timeSinceKickForKick <= 0))
                {
                    if (currentKickState == KickState.None)
                    {
                        currentKickState = KickState.PreparingToKick;
                    }
                    HandleKickStateForSpike();
                }
                else if (Vector3.Distance(player.transform.position, targetPos) < veryCloseThreshold)
                {
                    if (currentKickState == KickState.None)
                    {
                        currentKickState = KickState.PreparingToKick;
                    }
                    HandleKickStateForSpike();
                }

                // The strategy check keeps this timeout from replacing a strategy that was changed
                // earlier in the same tick.
                if (spikeDuration <= 0 && strategy == Strategy.Spike)
                {
                    strategy = Strategy.Attack;
                }
                return;
            }


            if (strategy == Strategy.PinkBall)
            {
                if (targetPinkBall == null)
                {
                    strategy = Strategy.Attack;
                    return;
                }
                // This is the pink-ball counterpart of the spike branch. It aims the kick at a
                // player through the same spike kick state machine.
                if (targetPlayer == null)
                {
                    targetPlayer = SelectBestPlayer(aiController.GetPlayersOnStage());
                }

                // Same geometry as the spike branch: stand 1.75 units behind the pink ball,
                // opposite the target player.
                Vector3 dirTargetFromBall = (targetPlayer.transform.position - targetPinkBall.transform.position).normalized;
                float distanceFromBall = 1.75f;
                targetPos = targetPinkBall.transform.position - dirTargetFromBall * distanceFromBall;

                // go towards target position
                UpdateJoystickDirBasedOnTarget();
                pinkDuration -= TimeData.TickRate;


                if (currentKickState != KickState.None || (Vector3.Distance(player.transform.position, targetPos) < closeForKickThreshold
                    && timeSinceKickForKick <= 0))
                {
                    if (currentKickState == KickState.None)
                    {
                        currentKickState = KickState.PreparingToKick;
                    }
                    HandleKickStateForSpike();
                }
                else if (Vector3.Distance(player.transform.position, targetPos) < veryCloseThreshold)
                {
                    if (currentKickState == KickState.None)
                    {
                        currentKickState = KickState.PreparingToKick;
                    }
                    HandleKickStateForSpike();
                }

                if (pinkDuration <= 0 && strategy == Strategy.PinkBall)
                {
                    strategy = Strategy.Attack;
                }
                return;
            }


            // Wander branch. Whenever the bot gets within veryCloseThreshold of its point, it
            // picks a new random point, until wanderDuration runs out.
            if (strategy == Strategy.Wander)
            {
                if (Vector3.Distance(player.transform.position, targetPos) < veryCloseThreshold)
                {
                    SetRandomPosAsNewTarget();

                }
                UpdateJoystickDirBasedOnTarget();
                wanderDuration -= TimeData.TickRate;
                // A timed-out wander returns to Attack and clears both the post-kick flag and the
                // one-shot random-position guard.
                if (wanderDuration <= 0 && strategy == Strategy.Wander)
                {
                    wanderAfterKick = false;
                    strategy = Strategy.Attack;
                    hasSetRandomPos = false;
                }
                return;
            }

            // Strategy rolls run only while no kick is in progress. They run in the order spike,
            // pink, wander, so a later success in the same tick overwrites the strategy chosen by
            // an earlier one.
            if (currentKickState == KickState.None && spikeCooldownMeter <= 0)
            {
                // Spike and pink strategies are offered only when the idol is held, by this bot or
                // another. While it is Free, every roll fails and restarts the meter.
                if (UnityEngine.Random.value <= spikeProbability && botIdolState != BotIdolState.Free)
                {
                    Spike();
                }
                else
                {
                    spikeCooldownMeter = spikeCooldownMax;
                }
            }

            if (currentKickState == KickState.None && pinkCooldownMeter <= 0)
            {
                if (UnityEngine.Random.value <= pinkProbability && botIdolState != BotIdolState.Free)
                {
                    Pinkball();
                }
                else
                {
                    pinkCooldownMeter = pinkCooldownMax;
                }
            }

            if (currentKickState == KickState.None && wanderCooldownMeter <= 0)
            {
                if (UnityEngine.Random.value <= wanderProbability)
                {
                    Wander();
                }
                else
                {
                    wanderCooldownMeter = wanderCooldownMax;
                }
            }

            // Stays None unless a visible player makes SetNewTargetIdol choose a target.
            TargetType target = TargetType.None;
            if (currentKickState == KickState.None)
            {
                // The first tick on which someone becomes visible starts a wander, so the
                // targeting below uses this tick's idol target only for one tick before the wander
                // branch takes over.
                if (PlayerVisibilityCheck())
                {
                    if (!visiblePlayers)
                    {
                        visiblePlayers = true;
                        tPlayerReload = UnityEngine.Random.Range(1.25f, 1.65f);
                        Wander();
                    }

                }
                else
                {
                    visiblePlayers = false;
                }
                // When nobody is visible, target stays None and targetPos is not refreshed here.
                // HandleTargetType then handles it.
                if (visiblePlayers)
                {
                    target = SetNewTargetIdol();

                }

                HandleTargetType(target);



                // Rolling, and ending a roll early near an approaching target, apply only while
                // the idol is held.
                if (botIdolState != BotIdolState.Free)
                {
                    RollingHandler(target);
                    // While chasing a player in a roll, prematureEndRoll may press roll to stop
                    // when the two paths are about to cross.
                    if (target == TargetType.Player && player.CurrentState() == PlayerState.RollPress)
                    {
                        prematureEndRoll(targetPlayer);
                    }
                }
            }
            // When another player holds the idol, the same distance rules as the spike branch
            // start and advance a kick, but through HandleKickState, which aims at holes.
            if (botIdolState == BotIdolState.Stolen)
            {
                if (currentKickState != KickState.None || (Vector3.Distance(player.transform.position, targetPos) < closeForKickThreshold
                && timeSinceKickForKick <= 0))
                {
                    if (currentKickState == KickState.None)
                    {
                        currentKickState = KickState.PreparingToKick;
                    }
                    HandleKickState();
                }
                else if (Vector3.Distance(player.transform.position, targetPos) < veryCloseThreshold)
                {
                    if (currentKickState == KickState.None)
                    {
                        currentKickState = KickState.PreparingToKick;
                    }
                    HandleKickState();
                }
            }
            #region picked
            // When the idol is free, any player within veryCloseThreshold is kicked at. Joystick
            // input points at each close player in list order, so the last one in range sets the
            // final direction.
            if (botIdolState == BotIdolState.Free)
            {
                List<PlayerItem> otherPlayers = aiController.GetPlayersOnStage();
                bool hitOtherPlayers = false;
                if (otherPlayers.Count > 0)
                {
                    foreach (PlayerItem otherPlayer in otherPlayers)
                    {
                        if (Vector3.Distance(player.transform.position, otherPlayer.transform.position) < veryCloseThreshold)
                        {
                            if (currentKickState == KickState.None)
                            {
                                currentKickState = KickState.PreparingToKick;
                            }
                            Vector3 dir = otherPlayer.transform.position - player.transform.position;
                            Vector2 joystickDir = new Vector2(dir.x, dir.z).normalized;
                            aiController.GiveJoystickInput(joystickDir);
                            HandleKickState();
                            hitOtherPlayers = true;
                        }
                    }
                }

                // Keeps a kick that has already started advancing after the nearby players have
                // moved out of range.
                if (currentKickState != KickState.None && !hitOtherPlayers)
                {
                    HandleKickState();
                }

                // On arriving at targetPos, the bot alternates between two escape points: first an
                // adaptive one at half distance plus a noise offset, then a full-distance one. The
                // noise vector is generated once per pair, for its adaptive half.
                if (Vector3.Distance(player.transform.position, targetPos) < 0.8f && currentKickState == KickState.None && !secondary)
                {
                    if (shouldGenerateNoise)
                    {
                        randomNoiseVector = GenerateRandomVector(3f, 4f);
                        shouldGenerateNoise = false;
                    }
                    targetPos = EscapePositionAdaptive();
                    secondary = true;
                }
                // This check follows the adaptive one. It measures against the newly set adaptive
                // point, so the full-distance point is chosen only once the bot reaches that point
                // on a later tick.
                if (Vector3.Distance(player.transform.position, targetPos) < 0.8f && currentKickState == KickState.None && secondary)
                {
                    secondary = false;
                    targetPos = EscapePosition();
                    shouldGenerateNoise = true;
                }
            }

            #endregion

            // Final steering for the default path. It uses whatever targetPos the steps above
            // left.
            UpdateJoystickDirBasedOnTarget();

            // Re-arming only those timers that are at or below zero makes each gate open for just
            // one tick per period.
            if (tStandUp <= 0)
            {
                tStandUp = refreshRateStandUp;
            }
            if (tRoll <= 0)
            {
                tRoll = refreshRateRoll;
            }
            if (wanderCooldownMeter <= 0)
            {
                wanderCooldownMeter = wanderCooldownMax;
            }
            if (spikeCooldownMeter <= 0)
            {
                spikeCooldownMeter = spikeCooldownMax;
            }

            if (pinkCooldownMeter <= 0)
            {
                pinkCooldownMeter = pinkCooldownMax;
            }

            // The kick countdown restarts from refreshRateRoll. refreshRateKick is overwritten
            // with that same value, so the difficulty's refreshRateKick does not survive the first
            // re-arm.
            if (timeSinceKickForKick <= 0)
            {
                refreshRateKick = refreshRateRoll;
                timeSinceKickForKick = refreshRateKick;
            }

            #endregion
        }

        /// <summary>
        /// Kick steps for the spike and pink strategies. Aiming points at targetPlayer, and only
        /// while active holes exist. Release returns the machine to None without starting a wander,
        /// so the spike or pink strategy goes on afterwards.
        /// </summary>
        private void HandleKickStateForSpike()
        {
            switch (currentKickState)
            {
                case KickState.None:
                    break;
                case KickState.PreparingToKick:
                    Vector3 dir = targetPlayer.transform.position - player.transform.position;
                    Vector2 joystickDir = new Vector2(dir.x, dir.z).normalized;
                    aiController.PressKick();
                    previousKickState = currentKickState;
                    currentKickState = KickState.Aim;
                    timeSinceLastKickForRoll = 1;
                    timeLeftToAim = aimTimeAfterKick;
                    break;
                case KickState.Aim:
                    // Cancels Tick's decrement of the kick countdown for each tick spent aiming.
                    timeSinceKickForKick += TimeData.TickRate;
                    timeLeftToAim -= TimeData.TickRate;
                    if (timeLeftToAim > 0)
                    {
                        if (aiController.GetActiveHoles().Count > 0)
                        {
                            Vector3 dirToAim = targetPlayer.transform.position - player.transform.position;
                            Vector2 joystickDirToAim = new Vector2(dirToAim.x, dirToAim.z).normalized;
                            aiController.GiveJoystickInput(joystickDirToAim);
                        }
                    }
                    else
                    {
                        previousKickState = currentKickState;
                        currentKickState = KickState.Release;
                        timeSinceLastKickForRoll = 1;
                        // Returning right after switching to Release leaves the actual release to
                        // the next call.
                        return;
                    }
                    break;
                case KickState.Release:
                    aiController.ReleaseKick();
                    currentKickState = KickState.None;

                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Presses roll to stop when the two players move in opposite directions on one axis and
        /// are lined up within 1.5 on the other. Example: the other's velocity X is +3 and this
        /// bot's is -2, with Z positions 5.2 and 4.5. That is a Z gap of 0.7, which is under 1.5,
        /// so roll is pressed.
        /// </summary>
        private void prematureEndRoll(PlayerItem targetPlayer)
        {
            float otherPlayerVelocityX = targetPlayer.playerController.GetTheoriticalVelocity().x;
            float otherPlayerVelocityZ = targetPlayer.playerController.GetTheoriticalVelocity().z;
            float otherPlayerCordX = targetPlayer.transform.position.x;
            float otherPlayerCordZ = targetPlayer.transform.position.z;

            float myVelocityX = player.playerController.GetTheoriticalVelocity().x;
            float myVelocityZ = player.playerController.GetTheoriticalVelocity().z;
            float myCordX = player.transform.position.x;
            float myCordZ = player.transform.position.z;


            float xError = 1.5f;
            float zError = 1.5f;
            bool onArrivalIOppositeDirX = (otherPlayerVelocityX > 0 && myVelocityX < 0) || (otherPlayerVelocityX < 0 && myVelocityX > 0);
            bool onArrivalIOppositeDirZ = (otherPlayerVelocityZ > 0 && myVelocityZ < 0) || (otherPlayerVelocityZ < 0 && myVelocityZ > 0);

            if (onArrivalIOppositeDirX && otherPlayerCordZ < myCordZ + zError && otherPlayerCordZ > myCordZ - zError)
            {
                aiController.QuickPressRoll();
            }
            else if (onArrivalIOppositeDirZ && otherPlayerCordX < myCordX + xError && otherPlayerCordX > myCordX - xError)
            {
                aiController.QuickPressRoll();
            }
        }

        /// <summary>
        /// Linear scan for the spike ball nearest to this bot. It returns null when the stage has
        /// none, which Spike uses to refuse the strategy.
        /// </summary>
        private BallComponent.BallItem GetClosestSpikeBall()
        {
            List<BallComponent.BallItem> spikeBalls = aiController.GetOnlySpikeOnStage();
            BallComponent.BallItem closestSpikeBall = null;
            float minDistance = float.MaxValue;

            foreach (var ball in spikeBalls)
            {
                float distanceToPlayer = Vector3.Distance(player.transform.position, ball.transform.position);
                if (distanceToPlayer < minDistance)
                {
                    minDistance = distanceToPlayer;
                    closestSpikeBall = ball;
                }
            }

            return closestSpikeBall;
        }

        private BallComponent.BallItem GetClosestPinkBall()
        {
            List<BallComponent.BallItem> pinkBalls = aiController.GetOnlyPinkBallsOnStage();
            BallComponent.BallItem closestPinkBall = null;
            float minDistance = float.MaxValue;

            foreach (var ball in pinkBalls)
            {
                float distanceToPlayer = Vector3.Distance(player.transform.position, ball.transform.position);
                if (distanceToPlayer < minDistance)
                {
                    minDistance = distanceToPlayer;
                    closestPinkBall = ball;
                }
            }

            return closestPinkBall;
        }

        /// <summary>
        /// A player counts as visible when their Y position is above zero and they are not
        /// invincible. The first such player ends the scan.
        /// </summary>
        private bool PlayerVisibilityCheck()
        {
            List<PlayerItem> otherPlayers = aiController.GetPlayersOnStage();
            foreach (PlayerItem otherPlayer in otherPlayers)
            {
                if (otherPlayer.transform.position.y > 0 && !otherPlayer.IsInvincible())
                {
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Sets targetPos from the idol state and returns what kind of target it is. Free heads for
        /// the idol. Holding heads for an escape point and returns None. Stolen chases the holder
        /// and also writes targetPlayer.
        /// </summary>
        public TargetType SetNewTargetIdol()
        {
            switch (botIdolState)
            {
                case BotIdolState.Free:
                    targetPos = GetIdolPos();
                    return TargetType.Idol;
                case BotIdolState.Holding:
                    targetPos = EscapePosition();
                    return TargetType.None;
                case BotIdolState.Stolen:
                    List<PlayerItem> otherPlayers = aiController.GetPlayersOnStage();
                    targetPlayer = SelectBestPlayer(otherPlayers);
                    if (targetPlayer != null)
                    {
                        targetPos = targetPlayer.transform.position;
                    }
                    return TargetType.Player;
                default:
                    SetRandomPosAsNewTarget();
                    return TargetType.None;
            }
        }

        /// <summary>
        /// Builds an escape point by pointing away from the players' centroid. It then subtracts
        /// the unit direction toward each approaching player and adds a 1.2-weighted pull toward
        /// the world origin near a border. The sum is not renormalized before scaling. The result
        /// is scaled from the world origin, not from the bot.
        /// </summary>
        private Vector3 EscapePosition()
        {
            List<PlayerItem> players = aiController.GetPlayersOnStage();
            if (players.Count > 0)
            {


                // Calculate the centroid of the nearby players
                Vector3 centroid = Centroid(players);

                // Calculate the vector from AI to the escape direction
                Vector3 escapeDirection = (player.transform.position - centroid).normalized;

                foreach (var otherPlayer in players)
                {
                    if (isMovingTowardsMe(otherPlayer))
                    {
                        // Calculate the vector from other player to AI
                        Vector3 toOtherPlayer = (otherPlayer.transform.position - player.transform.position).normalized;
                        escapeDirection -= toOtherPlayer;
                    }
                }

                if (CloseToBorder())
                {
                    // if x coord close to map border, escape in -(x coord of player)
                    Vector3 toCenter = (-1 * player.transform.position).normalized;
                    float trust = 1.2f;
                    escapeDirection += trust * toCenter;
                }

                // While the first point of a pair is pending, the half-distance form with noise is
                // used, the same as EscapePositionAdaptive.
                if (secondary)
                {
                    return escapeDirection * distanceMultiplier / 2 + randomNoiseVector;
                }
                else
                {
                    return escapeDirection * distanceMultiplier;
                }
            }
            else // if no player on stage
            {
                return aiController.GetRandomStagePos();
            }
        }



        /// <summary>
        /// Draws a random horizontal direction, gives it a magnitude between min and max, and then
        /// sets Y to 0.5.
        /// </summary>
        private Vector3 GenerateRandomVector(float min_magnitude, float max_magnitude)
        {
            float x = UnityEngine.Random.Range(-1f, 1f);
            float z = UnityEngine.Random.Range(-1f, 1f);

            Vector3 randomVector = new Vector3(x, 0, z);
            randomVector.Normalize();

            float newMagnitude = UnityEngine.Random.Range(min_magnitude, max_magnitude);
            randomVector *= newMagnitude;

            return new Vector3(randomVector.x, 0.5f, randomVector.z);
        }

        /// <summary>
        /// Same escape direction as EscapePosition, but always uses half the distance plus the
        /// stored noise vector. The free-idol branch uses it for the first point of each pair.
        /// </summary>
        private Vector3 EscapePositionAdaptive()
        {
            List<PlayerItem> otherPlayers = aiController.GetPlayersOnStage();
            if (otherPlayers.Count > 0)
            {


                // Calculate the centroid of the nearby otherPlayers
                Vector3 centroid = Centroid(otherPlayers);

                // Calculate the vector from AI to the escape direction
                Vector3 escapeDirection = (player.transform.position - centroid).normalized;

                foreach (var otherPlayer in otherPlayers)
                {
                    if (isMovingTowardsMe(otherPlayer))
                    {
                        // Calculate the vector from other player to AI
                        Vector3 toOtherPlayer = (otherPlayer.transform.position - player.transform.position).normalized;
                        escapeDirection -= toOtherPlayer;
                    }
                }


                if (CloseToBorder())
                {
                    // if x coord close to map border, escape in -(x coord of player)
                    Vector3 toCenter = (-1 * player.transform.position).normalized;
                    float trust = 1.2f;
                    escapeDirection += trust * toCenter;
                }


                return escapeDirection * distanceMultiplier / 2 + randomNoiseVector;


            }
            else // if no player on stage
            {
                return aiController.GetRandomStagePos();
            }
        }

        /// <summary>
        /// Builds the closest border point on each of the four stage edges at Y 0 and checks
        /// whether any lies within 0.5. The bot's own height counts in that distance, so a raised
        /// bot reads as farther from every border.
        /// </summary>
        private bool CloseToBorder()
        {
            Vector3 borderMin = new Vector3(minX, 0, player.transform.position.z);
            Vector3 borderMax = new Vector3(maxX, 0, player.transform.position.z);
            Vector3 borderMaxZ = new Vector3(player.transform.position.x, 0, maxZ);
            Vector3 borderMinZ = new Vector3(player.transform.position.x, 0, minZ);
            float distToBorderTolerance = 0.5f;


            if ((Vector3.Distance(player.transform.position, borderMin) < distToBorderTolerance || Vector3.Distance(
                    player.transform.position, borderMax) < distToBorderTolerance || Vector3.Distance(
                    player.transform.position, borderMinZ) < distToBorderTolerance ||
                    Vector3.Distance(player.transform.position, borderMaxZ) < distToBorderTolerance))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Mean of the players' positions. Both callers check that the list is not empty before
        /// calling, so the division by Count never divides by zero.
        /// </summary>
        private Vector3 Centroid(List<PlayerItem> otherplayers)
        {
            Vector3 centroid = Vector3.zero;

            foreach (var enemy in otherplayers)
            {
                centroid += enemy.transform.position;
            }

            return centroid / otherplayers.Count;
        }

        /// <summary>
        /// Adds one velocity step to the other player's position. If that predicted point is nearer
        /// to this bot than their current point, they count as approaching.
        /// </summary>
        private bool isMovingTowardsMe(PlayerItem otherPlayer)
        {
            Vector3 potentialFuturePosition = otherPlayer.transform.position + otherPlayer.playerController.GetTheoriticalVelocity();

            return Vector3.Distance(player.transform.position, potentialFuturePosition) <
                Vector3.Distance(player.transform.position, otherPlayer.transform.position);
        }

        /// <summary>
        /// Roll control while the idol is held. It stops rolling when there is no target, starts a
        /// roll toward a far target once the roll and post-kick gates are open, and has a 15%
        /// chance per tick of standing up near the target.
        /// </summary>
        private void RollingHandler(TargetType targetType)
        {
            if (botIdolState == BotIdolState.Free)
            {
                return;
            }
            // With no target, a roll in progress is ended as soon as the stand-up gate allows.
            if (targetType == TargetType.None && player.CurrentState() == PlayerState.RollPress && tStandUp <= 0) //stop rolling when at last target
            {
                aiController.QuickPressRoll();
                isRolling = false;
            }
            else if (targetType == TargetType.None)
            {
                return;
            }

            else if (player.CurrentState() != PlayerState.RollPress &&
                Vector3.Distance(player.transform.position, targetPos) >= distanceToRoll)
            {

                if (tRoll <= 0 && timeSinceLastKickForRoll <= 0)
                {
                    aiController.QuickPressRoll();
                    isRolling = true;
                }
            }
            // if rolling -> standUp when target near
            else if (UnityEngine.Random.value <= 0.15f && player.CurrentState() == PlayerState.RollPress
                    && Vector3.Distance(player.transform.position, targetPos) < distanceToStandUp
                    && tStandUp <= 0)
            {
                aiController.QuickPressRoll();
            }
        }

        /// <summary>
        /// Ball, Player and Idol targets just steer. A None target starts a wander once (while the
        /// idol is held) and re-picks a random point within 2 units, then steers.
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
                    UpdateJoystickDirBasedOnTarget();
                    break;
                case TargetType.None:
                    if (!hasSetRandomPos && botIdolState != BotIdolState.Free)
                    {
                        Wander();
                        hasSetRandomPos = true;
                    }
                    if (Vector3.Distance(targetPos, player.transform.position) < 2 && botIdolState != BotIdolState.Free)
                    {
                        SetRandomPosAsNewTarget();
                    }
                    UpdateJoystickDirBasedOnTarget();
                    break;
                default:
                    break;
            }
        }


        /// <summary>
        /// Gives the bot a fresh random point and steers toward it at once, so it is not left
        /// heading for the spot of a ball that has been removed.
        /// </summary>
        public void OnBallRemoved()
        {
            SetRandomPosAsNewTarget();
            UpdateJoystickDirBasedOnTarget();
        }

        /// <summary>
        /// Kick steps for the idol-stolen and free-idol cases. Aim gives up early when nothing was
        /// hit and otherwise steers toward the best hole. Both the early exit and Release start a
        /// short wander lasting between minBoundForRelease and maxBoundForRelease seconds.
        /// </summary>
        private void HandleKickState()
        {
            switch (currentKickState)
            {
                case KickState.None:
                    break;

                case KickState.PreparingToKick:
                    // The computed direction is not used as input, and is only computed when there
                    // is an active hole.
                    if (aiController.GetActiveHoles().Count > 0)
                    {
                        Vector3 dir = aiController.GetActiveHoles()[0].transform.position - player.transform.position;
                        Vector2 joystickDir = new Vector2(dir.x, dir.z).normalized;
                    }
                    aiController.PressKick();
                    previousKickState = currentKickState;
                    currentKickState = KickState.Aim;
                    timeSinceLastKickForRoll = 1;
                    timeLeftToAim = aimTimeAfterKick;
                    break;

                case KickState.Aim:
                    // release kick if currentBallHis is null
                    if (player.playerKick.currentBallHit == null)
                    {
                        aiController.ReleaseKick();
                        SetRandomPosAsNewTarget();
                        wanderAfterKick = true;
                        strategy = Strategy.Wander;

                        wanderDuration = UnityEngine.Random.Range(minBoundForRelease, maxBoundForRelease);
                        currentKickState = KickState.None;

                        timeSinceLastKickForRoll = 1;
                        return;
                    }
                    timeSinceKickForKick += TimeData.TickRate;
                    timeLeftToAim -= TimeData.TickRate;
                    if (timeLeftToAim > 0)
                    {
                        if (aiController.GetActiveHoles().Count > 0)
                        {
                            Vector3 dirOptimalToShoot = GetOptimalDirToShoot();
                            Vector2 joystickDirToAim = new Vector2(dirOptimalToShoot.x, dirOptimalToShoot.z).normalized;
                            aiController.GiveJoystickInput(joystickDirToAim);
                        }
                    }
                    else
                    {
                        previousKickState = currentKickState;
                        currentKickState = KickState.Release;
                        timeSinceLastKickForRoll = 1;
                        return;
                    }
                    break;

                case KickState.Release:
                    aiController.ReleaseKick();
                    SetRandomPosAsNewTarget();
                    wanderAfterKick = true;
                    strategy = Strategy.Wander;

                    wanderDuration = UnityEngine.Random.Range(minBoundForRelease, maxBoundForRelease);
                    currentKickState = KickState.None;

                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Returns the direction to the active hole whose angle from the ball direction (or from
        /// the movement direction when no ball is hit) is smallest. If the best angle is over 90
        /// degrees, or there are no holes and it stays at 1000, the ball direction is returned
        /// unchanged.
        /// </summary>
        public Vector3 GetOptimalDirToShoot()
        {
            List<Hole> holes = aiController.GetActiveHoles();

            Vector3 currentBallDir = player.playerController.CurrentDirection;
            if (player.playerKick.currentBallHit != null)
            {
                currentBallDir = player.playerKick.currentBallHit.transform.position - player.transform.position;
            }

            int minAngleHoleIndex = -1;
            float minHoleAngle = 1000;

            for (int i = 0; i < holes.Count; i++)
            {
                float angle = Vector3.Angle(holes[i].transform.position - player.transform.position, currentBallDir);
                if (angle < minHoleAngle)
                {
                    minHoleAngle = angle;
                    minAngleHoleIndex = i;
                }
            }

            if (minHoleAngle > 90)
            {
                return currentBallDir;
            }

            targetHole = holes[minAngleHoleIndex].transform.position;

            return holes[minAngleHoleIndex].transform.position - player.transform.position;
        }


        /// <summary>
        /// The list argument is not read. If the idol is stolen, the holder is returned. Otherwise
        /// a random grounded player is returned, or null when none is grounded.
        /// </summary>
        public PlayerItem SelectBestPlayer(List<PlayerItem> otherPlayers)
        {
            if (botIdolState == BotIdolState.Stolen)
            {
                return GetIdolHolder();
            }
            else
            {
                return GetRandomPlayer();
            }
        }

        /// <summary>
        /// Steers straight at targetPos on the XZ plane. The direction is normalized, so distance
        /// does not affect stick strength.
        /// </summary>
        public void UpdateJoystickDirBasedOnTarget()
        {
            Vector3 dir = targetPos - player.transform.position;
            Vector2 joystickDir = new Vector2(dir.x, dir.z).normalized;
            aiController.GiveJoystickInput(joystickDir);
        }

        /// <summary>
        /// Steers at the first hole returned by GetYourActiveHoles and does nothing when that list
        /// is empty.
        /// </summary>
        public void UpdateJoystickDirBasedOnHole()
        {
            List<Hole> holes = aiController.GetYourActiveHoles();
            if (holes.Count > 0)
            {
                Vector3 dir = holes[0].transform.position - player.transform.position;
                Vector2 joystickDir = new Vector2(dir.x, dir.z).normalized;
                aiController.GiveJoystickInput(joystickDir);
            }
        }

        /// <summary>
        /// The ContextMenu attribute lets this be triggered from the component's Inspector menu.
        /// </summary>
        [ContextMenu("GetRandomPosOnStage")]
        public void SetRandomPosAsNewTarget()
        {
            targetPos = aiController.GetRandomStagePos();
        }

        //Get the closest player that is grounded
        public PlayerItem GetClosestPlayer()
        {
            // The first grounded candidate is always taken, whatever its distance, so the starting
            // value of 1000 never excludes a player. The method returns null when no other player
            // is grounded.
            List<PlayerItem> players = SingletonMB<LevelManagerServer>.Instance.PlayersItem;
            PlayerItem closest = null;
            float distance = 1000;
            for (int i = 0; i < players.Count; i++)
            {
                if (player != players[i])
                    if (players[i].ItemController.Grounded)
                    {
                        if (closest == null)
                        {
                            closest = players[i];
                            distance = Vector3.Distance(players[i].transform.position, player.transform.position);
                        }
                        else if (closest != null && Vector3.Distance(players[i].transform.position, player.transform.position) < distance)
                        {
                            distance = Vector3.Distance(players[i].transform.position, player.transform.position);
                            closest = players[i];
                        }

                    }
            }
            return closest;
        }
        public PlayerItem GetRandomPlayer()
        {
            // Picks uniformly among the other players who are grounded. The integer Range excludes
            // its upper bound, so the index always stays within the list.
            List<PlayerItem> players = SingletonMB<LevelManagerServer>.Instance.PlayersItem;
            List<PlayerItem> groundedPlayers = new();
            for (int i = 0; i < players.Count; i++)
            {
                if (player != players[i])
                    if (players[i].ItemController.Grounded)
                    {
                        groundedPlayers.Add(players[i]);
                    }
            }
            if (groundedPlayers.Count == 0)
            {
                return null;
            }
            return groundedPlayers[UnityEngine.Random.Range(0,groundedPlayers.Count)];
        }

        /// <summary>
        /// When the player returns to the None state after flying, rolling or an impact, this picks
        /// a new idol-based target, steers at it and abandons any kick in progress.
        /// </summary>
        protected override void OnStateChange()
        {
            PlayerState current = player.CurrentState();
            PlayerState previous = player.PreviousState();
            if (current == PlayerState.None)
            {
                if (previous == PlayerState.Fly || previous == PlayerState.RollPress || shouldStandUp)
                {
                    SetNewTargetIdol();
                    UpdateJoystickDirBasedOnTarget();
                    shouldRoll = true;
                    shouldStandUp = false;
                    currentKickState = KickState.None;
                }
            }
        }
        /// <summary>
        /// Enabling the component goes through Reset, which re-arms shouldRoll.
        /// </summary>
        public void OnEnable()
        {
            Reset();
        }
    }
}
