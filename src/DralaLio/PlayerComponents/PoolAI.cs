/*
 * Steers an AI-controlled player through aiController outputs (joystick direction, roll press,
 * kick press and release) from a fixed-step Tick. Each full tick counts down shared timers, then
 * runs one of three strategies: Annoy chases a random grounded opponent, Wander drives to random
 * stage points, and Attack picks one of its own balls, stands behind it on the line from a goal
 * hole and kicks it. Kicking is a small state machine (PreparingToKick, Aim, Release) that keeps
 * running across ticks once started. Base-class hooks and the player's bouncer event only raise
 * flags that later ticks act on, and OnStateChange re-targets when the player settles back to
 * Idle.
 */
using System.Collections.Generic;
using DralaLio.BallComponent;
using UnityEngine;

namespace DralaLio.PlayerComponents
{
    public class PoolAI : AIBrain
    {
        /// <summary>
        /// Counts full ticks that got past the start delay; small ticks and delayed ticks don't add
        /// to it.
        /// </summary>
        public int tickCOunt;
        public int difficultyLevel;
        public bool shouldRoll = false;
        /// <summary>
        /// Raised by impacts; while it stays true, each small tick presses roll again as long as
        /// the player is rolling, and only OnStateChange clears it once the player reaches Idle.
        /// </summary>
        public bool shouldStandUp = false;
        /// <summary>
        /// Point the joystick steers toward; only its x and z are used for steering, and y is
        /// forced to 0.5 whenever it is set from a ball or a player.
        /// </summary>
        public Vector3 targetPos;
        public BallItem targetBall;
        /// <summary>
        /// When true, the Attack-path kick at closeForKickThreshold is skipped, leaving only the
        /// veryCloseThreshold trigger.
        /// </summary>
        public bool isTargetingSecondaryTarget;
        /// <summary>
        /// Lets the short fallback wander in HandleTargetType start only once, until a wander ends
        /// and clears it.
        /// </summary>
        private bool hasSetRandomPos = false;
        /// <summary>
        /// Seconds the kick is held and aimed after the press before it is released.
        /// </summary>
        [SerializeField] private float aimTimeAfterKick = 1f;
        public float refreshRateOptimalDirGoal = 1f;

        public Strategy strategy = Strategy.Attack;
        private KickState previousKickState;
        private KickState currentKickState = KickState.None;
        private float timeSinceLastKick = 0f;
        /// <summary>
        /// Counts down from aimTimeAfterKick during Aim; reaching zero moves the kick to Release.
        /// </summary>
        private float timeLeftToAim;
        /// <summary>
        /// A cooldown: distance-triggered kicks start only when it is at or below zero, and the end
        /// of a full Attack tick refills it. During Aim, HandleKickState adds one tick back,
        /// cancelling the start-of-tick decrement, so the cooldown holds still while aiming.
        /// </summary>
        private float timeSinceKickForKick;
        
        /// <summary>
        /// A roll starts only when the target is at least this far away; with distanceToStandUp
        /// below it, e.g. 4 and 3, a player between 3 and 4 units away keeps whichever state it is
        /// in.
        /// </summary>
        [SerializeField] private float distanceToRoll = 4f; 
        private float distanceToStandUp = 3f;
        /// <summary>
        /// Inside this distance a kick starts even when the cooldown or the secondary-target flag
        /// would block it, and a wander point counts as reached.
        /// </summary>
        private float veryCloseThreshold = 1.2f;
        /// <summary>
        /// Half-width of the range each kick's aim offset is drawn from; zero turns the rotation of
        /// the aim direction off.
        /// </summary>
        public float randomness;
        /// <summary>
        /// Drawn once in PreparingToKick and applied on every aim tick of that kick, so one kick
        /// keeps a steady error.
        /// </summary>
        private float currentRandomness; 
        private float minBoundForRelease = 0.3f;
        private float maxBoundForRelease = 0.6f;

        [Tooltip("refresh rate of the roll input in seconds")]
        public float refreshRateRoll;
        [Tooltip("refresh rate of the standUp input in seconds")]
        public float refreshRateStandUp;
        /// <summary>
        /// tRoll and tStandUp count down each tick and are refilled at the end of a full Attack
        /// tick once at or below zero. A press gated on them can therefore happen only on the full
        /// tick where the timer has just run out, about once per refresh period.
        /// </summary>
        private float tRoll;
        private float tStandUp;
        /// <summary>
        /// Countdown limiting how often SetNewTargetPool re-picks targetHole; refilled from
        /// refreshRateOptimalDirGoal at the end of a full Attack tick.
        /// </summary>
        public float _refreshRateOptimalDirGoal = 0f;
        /// <summary>
        /// Goal position the stand point is computed from; set by GetOptimalDirToGoal, and
        /// Vector3.zero until a goal is first picked.
        /// </summary>
        private Vector3 targetHole;

        private int roll_cooldown = 0;

        /// <summary>
        /// Latches ball visibility, so tBallReload is drawn only on the tick a ball becomes
        /// visible.
        /// </summary>
        private bool visibleBall;
        /// <summary>
        /// Set to one second on each kick-state change and counted down; while positive,
        /// RollingHandler won't start a roll.
        /// </summary>
        private float timeSinceLastKickForRoll;

        private bool isRolling = false;

        private bool _appliedRandomness = false;
        /// <summary>
        /// Range in seconds for a regular wander, drawn with float Random.Range, which can return
        /// either bound.
        /// </summary>
        public float wanderLowerBound = 2f;
        public float wanderUpperBound = 3f;
        /// <summary>
        /// Range in seconds for an annoy episode; annoyDuration is decremented by TimeData.TickRate
        /// on each full Annoy tick.
        /// </summary>
        public float annoyLowerBound = 10f;
        public float annoyUpperBound = 15f;
        private float annoyChargingDuration;
        [SerializeField] public float annoyCooldownMax = 5f;
        /// <summary>
        /// Chance, checked each time annoyCooldownMeter runs out, that an annoy episode starts; on
        /// a failed check the meter just refills.
        /// </summary>
        [SerializeField] public float annoyProbability = 0.95f;
        /// <summary>
        /// Cosine limit for the heading-toward tests on balls and players: a dot of two unit
        /// vectors above 0.8 means an angle under about 37 degrees. A zero velocity normalizes to
        /// zero and gives a dot of 0, so it never counts as heading anywhere while the threshold is
        /// positive.
        /// </summary>
        public float dotThreshold = 0.8f;
        [SerializeField] public float wanderCooldownMax = 4f;
        
        public float refreshRateKick = 0.2f;
        public float refreshRateKickAnnoy = 2f;
    
        private float wanderDelayForRelease = 0;

        private float tBallReload = 0;
        /// <summary>
        /// Limits an annoy episode to a single roll press; cleared when the episode ends.
        /// </summary>
        private bool hasInitiatedAnnoyRoll = false;

        /// <summary>
        /// Chance, checked each time wanderCooldownMeter runs out with no kick in progress, that a
        /// wander starts.
        /// </summary>
        [SerializeField] public float wanderProbability = 0.3f;  
        public float closeForKickThreshold = 2.82f; 

        private bool wandering = false;
        public float wanderDuration = 0f;
        public Vector3 wanderTarget;
        private bool annoying = false;
        /// <summary>
        /// Opponent chased in Annoy; it may be re-picked mid-episode when it is stunned and heading
        /// into a hole.
        /// </summary>
        private PlayerItem targetPlayerAnnoy;
        public float annoyDuration = 0f;
        /// <summary>
        /// wanderCooldownMeter and annoyCooldownMeter only count down while their own strategy is
        /// inactive, so time spent wandering or annoying does not shorten the next wait.
        /// </summary>
        private float wanderCooldownMeter;
        private float annoyCooldownMeter;

        [Tooltip("Max delay before starting ai behaviour")]
        public float MaxStartDelay;
        /// <summary>
        /// Remaining delay before Tick does anything, drawn from 0 to MaxStartDelay in Initialize
        /// and in OnActivateMovement.
        /// </summary>
        private float randomStartDelay;
        
        [Tooltip("Chance to chose the best target  1 = always chose best target")]
        public float choseBestTargetChance;
        
        public override void Initialize(AIController aiController,AIDifficultyData aIDifficultyData)
        {
            base.Initialize(aiController,aIDifficultyData);
            shouldRoll = true;
            tRoll = 0f;
            tStandUp = 0f;
            // Uses MaxStartDelay as it stands at this point; a value set later only affects the
            // next OnActivateMovement.
            randomStartDelay = Random.Range(0f, MaxStartDelay);

            // Both meters start full, so the first wander or annoy check happens only after a full
            // cooldown.
            wanderCooldownMeter = wanderCooldownMax;
            annoyCooldownMeter = annoyCooldownMax;
        
            // Bouncer impacts are treated like OnImpact: both only raise shouldStandUp.
            player.OnImpactBouncer += OnImpactBouncer;
        }

        public override void InitializeDifficulty(AIDifficultyData aIDifficultyData)
        {
            // Copies tuning only; running timers and meters keep their current values, so new
            // maxima and refresh rates apply from their next refill.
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
            refreshRateKickAnnoy = aIDifficultyData.refreshRateKickAnnoy;
            distanceToRoll = aIDifficultyData.distanceToRoll;
            distanceToStandUp = aIDifficultyData.distanceToStandUp;

            annoyLowerBound = aIDifficultyData.annoyLowerBound;
            annoyUpperBound = aIDifficultyData.annoyUpperBound;
            annoyCooldownMax = aIDifficultyData.annoyCooldownMax;
            annoyProbability = aIDifficultyData.annoyProbability;
            dotThreshold = aIDifficultyData.dotThreshold;
            closeForKickThreshold = aIDifficultyData.closeForKickThreshold;
            veryCloseThreshold = aIDifficultyData.veryCloseThreshold;
        }
    
        public override void Reset()
        {
            shouldRoll = true;
        }

        protected override void OnImpact()
        {
            shouldStandUp = true;
        }
    
        protected void OnImpactBouncer()
        {
            shouldStandUp = true;
        }

        protected override void OnRespawn()
        {
            shouldRoll = true;
        }

        protected override void OnActivateMovement()
        {
            shouldRoll = true;
            // Re-drawing the delay makes Tick idle again for up to MaxStartDelay seconds after
            // movement is re-enabled.
            randomStartDelay = Random.Range(0f, MaxStartDelay);
        }

        private void Wander(bool specialValues = false, float lower = 0f, float Upper = 0f)
        {
            // The strategy takes effect in the next Tick's Wander branch. specialValues lets a
            // caller pass its own duration range, as HandleTargetType does with 0.2 to 0.4
            // seconds.
            SetRandomPosAsNewTarget();
            strategy = Strategy.Wander;
            if (!specialValues)
            {
                wanderDuration = Random.Range(wanderLowerBound, wanderUpperBound);
            }
            else
            {
                wanderDuration = Random.Range(lower, Upper);
            }
        }
        
        private void AnnoyRandomPlayer()
        {
            targetPlayerAnnoy = GetRandomPlayer();

            if (targetPlayerAnnoy != null)
            {
                targetPos = targetPlayerAnnoy.transform.position;
                targetPos.y = 0.5f;
                UpdateJoystickDirBasedOnTarget();
            }
            // The strategy becomes Annoy even when no opponent qualifies; the next Tick's Annoy
            // branch then sees a null target and returns to Attack.
            strategy = Strategy.Annoy;
        }
        
        public override void Tick(bool small = false)
        {
            Debug.DrawLine(transform.position, targetPos, Color.magenta);
            // Until the start delay runs out, every tick returns here, so none of the timers below
            // count down yet.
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

            if (tBallReload > 0)
            {
                tBallReload -= TimeData.TickRate;
            }
    
            if (wanderCooldownMeter > 0f && strategy != Strategy.Wander)
            {
                wanderCooldownMeter -= TimeData.TickRate;
            }
    
            if (annoyCooldownMeter > 0 && strategy != Strategy.Annoy)
            {
                annoyCooldownMeter -= TimeData.TickRate;
            }

            if (timeSinceKickForKick > 0)
            {
                timeSinceKickForKick -= TimeData.TickRate;
            }

            if (_refreshRateOptimalDirGoal > 0)
            {
                _refreshRateOptimalDirGoal -= TimeData.TickRate;
            }
            
            // Small ticks only advance timers and keep pressing roll to stand up after an impact;
            // targeting, strategies and kicking run on full ticks only.
            if (small)
            {
                if (shouldStandUp && player.CurrentState() == PlayerState.Rolling)
                {
                    aiController.QuickPressRoll();
                }
                return;
            }
            tickCOunt++;

            // When the player's own speed state is Stop while rolling, a press ends the roll, but
            // only on a tick the stand-up timer allows.
            if (player.BallSpeedState.GetSpeedState() == SpeedState.Stop && player.CurrentState() == PlayerState.Rolling && tStandUp <= 0f)
            {
                aiController.QuickPressRoll();
            }

            if (strategy == Strategy.Annoy)
            {
                // If the chased player is stunned and heading into an active hole, another
                // opponent is picked, possibly the same one. This path returns before the kick
                // checks and the end-of-episode check.
                if (targetPlayerAnnoy != null && IsPlayerEnteringHole())
                {
                    targetPlayerAnnoy = GetRandomPlayer();

                    if (targetPlayerAnnoy != null)
                    {
                        targetPos = targetPlayerAnnoy.transform.position;
                        targetPos.y = 0.5f;
                        UpdateJoystickDirBasedOnTarget();
                    
                        annoyDuration -= TimeData.TickRate;
                        return;
                    }
                }

                // Reached when no opponent was found, either when the episode started or when
                // re-picking.
                if (targetPlayerAnnoy == null)
                {
                    strategy = Strategy.Attack;
                    hasInitiatedAnnoyRoll = false;
                    return;
                }
                
                targetPos = targetPlayerAnnoy.transform.position;
                targetPos.y = 0.5f;
                UpdateJoystickDirBasedOnTarget();

                // One roll press per episode, sent only while not already rolling and when tRoll
                // allows it.
                if (!hasInitiatedAnnoyRoll && player.CurrentState() != PlayerState.Rolling && tRoll<=0)
                {
                    aiController.QuickPressRoll();
                    hasInitiatedAnnoyRoll = true;
                }
                annoyDuration -= TimeData.TickRate;


                // && binds tighter than ||, so this reads: a kick already in progress, or within
                // closeForKickThreshold with the kick cooldown at or below zero.
                if (currentKickState != KickState.None || Vector3.Distance(player.transform.position, targetPos) < closeForKickThreshold && timeSinceKickForKick <= 0f)
                {
                    if (currentKickState == KickState.None)
                    {
                        currentKickState = KickState.PreparingToKick; // Start the kick sequence
                    }
                    HandleKickState();
                }
                else if (Vector3.Distance(player.transform.position, targetPos) < veryCloseThreshold)
                {
                    if (currentKickState == KickState.None)
                    {
                        currentKickState = KickState.PreparingToKick; // Start the kick sequence
                    }
                    HandleKickState();
                }
            
            
                if (annoyDuration <= 0 && strategy == Strategy.Annoy)
                {
                    strategy = Strategy.Attack;
                    hasInitiatedAnnoyRoll = false;
                }
                // This return also skips the timer refills at the end of Tick, so during Annoy
                // those timers stay at or below zero once they run out and are refilled only after
                // the strategy changes.
                return;
            }
        
            if (strategy == Strategy.Wander)
            {
                // Reaching the current wander point picks a new random one, so the player keeps
                // moving until wanderDuration runs out.
                if (Vector3.Distance(player.transform.position, targetPos) < veryCloseThreshold)
                {
                    SetRandomPosAsNewTarget();
                }
            
                UpdateJoystickDirBasedOnTarget();
                wanderDuration -= TimeData.TickRate;
            
                if (wanderDuration <= 0 && strategy == Strategy.Wander)
                {
                    strategy = Strategy.Attack;
                    // Clearing this lets HandleTargetType start another short fallback wander if
                    // there is still no target.
                    hasSetRandomPos = false;
                }
                // Like the Annoy branch, this return skips the end-of-tick refills.
                return;
            }

            // Neither check returns, so on the tick a wander or annoy starts, the ball targeting
            // below still runs and can overwrite targetPos and the joystick for that tick. If both
            // cooldowns run out together, a successful annoy replaces the wander.
            if (currentKickState == KickState.None && wanderCooldownMeter <= 0f )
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

            if (currentKickState == KickState.None && annoyCooldownMeter <= 0f)
            {
                if (UnityEngine.Random.value <= annoyProbability)
                {
                   AnnoyRandomPlayer();
                   // The meter refills in both outcomes and doesn't count down again until the
                   // annoy episode ends.
                   annoyDuration = Random.Range(annoyLowerBound, annoyUpperBound);
                   annoyCooldownMeter = annoyCooldownMax;
                }
                else
                {
                    annoyCooldownMeter = annoyCooldownMax;
                }
            }
            
            if (currentKickState == KickState.None)
            {
                // Targeting runs only while no kick is in progress, so a kick keeps the stand
                // point it started from.
                if (BallVisibilityCheck())
                {
                    if (visibleBall == false)
                    {
                        visibleBall = true;
                        tBallReload = Random.Range(0.25f, 0.65f);
                    }
                }
                else
                {
                    visibleBall = false;
                }

                TargetType targetType = TargetType.None;
            
                if (visibleBall)
                {
                    // With no own ball above y 0, targetType stays None and HandleTargetType
                    // starts the short fallback wander.
                    targetType = SetNewTargetPool();
                }
                HandleTargetType(targetType);
                RollingHandler(targetType);

                // targetBall is null until a ball has been chosen, and prematureEndRoll
                // dereferences it.
                if (targetType == TargetType.None && targetBall != null && player.CurrentState() == PlayerState.Rolling)
                {
                    prematureEndRoll(targetBall);
                }
            }

            // Same precedence as in the Annoy branch: a kick in progress, or within
            // closeForKickThreshold with no secondary target and an expired cooldown. The else
            // branch kicks inside veryCloseThreshold regardless of those two conditions.
            if (currentKickState != KickState.None || Vector3.Distance(player.transform.position, targetPos) < closeForKickThreshold && !isTargetingSecondaryTarget && timeSinceKickForKick <= 0f)
            {
                if (currentKickState == KickState.None)
                {
                    currentKickState = KickState.PreparingToKick; // Start the kick sequence
                }
                HandleKickState();
            }
            else if (Vector3.Distance(player.transform.position, targetPos) < veryCloseThreshold)
            {
                if (currentKickState == KickState.None)
                {
                    currentKickState = KickState.PreparingToKick; // Start the kick sequence
                }
                HandleKickState();
            }

            // Each timer that ran out during this tick restarts here, so the gates above read it
            // as expired for just this one tick.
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
        
            if (timeSinceKickForKick <= 0)
            {
                // The Annoy and Wander branches return before reaching here, so Annoy is seen only
                // on the tick an episode starts in the cooldown check above; that tick gets
                // refreshRateKickAnnoy.
                if (strategy == Strategy.Annoy)
                {
                    timeSinceKickForKick = refreshRateKickAnnoy;
                }
                else
                {
                    timeSinceKickForKick = refreshRateKick;
                }
            }

            if (_refreshRateOptimalDirGoal <= 0f)
            {
                _refreshRateOptimalDirGoal = refreshRateOptimalDirGoal;
            }
        }

        public bool IsPlayerEnteringHole()
        {
            // Needs targetPlayerAnnoy to be non-null, which the Tick caller checks first. True
            // only when the target is stunned and its theoretical velocity points toward some
            // active hole, at any distance.
            var gtVel = targetPlayerAnnoy.playerController.GetTheoriticalVelocity();
            var position = targetPlayerAnnoy.transform.position;
            var isStunned = targetPlayerAnnoy.CurrentState() == PlayerState.Stunned;
                
            if (IsPlayerHeadingToAnyHole(position, gtVel,isStunned))
            {
                return true;
            }
            return false;
        }
        
        private bool IsPlayerHeadingToAnyHole(Vector3 playerPosition, Vector3 playerVelocity, bool stunFlag)
        {
            // Every hole is checked with no early exit; the stun flag gates each match, so a
            // player that isn't stunned never counts.
            var holes = aiController.GetActiveHoles();
            var isEntering = false;
            foreach (var hole in holes)
            {
                if (IsPlayerHeadingToHole(playerPosition, playerVelocity, hole.transform.position) && stunFlag)
                {
                    isEntering = true;
                }
            }
        
            return isEntering;
        }

        private bool IsPlayerHeadingToHole(Vector3 playerPosition, Vector3 playerVelocity, Vector3 holePosition)
        {
            // Only direction matters: the distance to the hole is ignored, and y is part of both
            // vectors.
            Vector3 dirToHole = (holePosition - playerPosition).normalized;
            Vector3 playerDir = playerVelocity.normalized;

            return Vector3.Dot(dirToHole, playerDir) > dotThreshold;
        }
        
        private bool BallVisibilityCheck()
        {
            // A ball counts only while its y position is above zero; the first such ball ends the
            // search.
            var balls = aiController.GetYourBallOnStage();
            if (balls.Count > 0)
            {
                foreach (BallItem ball in balls)
                {
                    if (ball.transform.position.y > 0)
                    {
                        return true;                    
                    }
                }   
            }

            return false;
        }

        public TargetType SetNewTargetPool()
        {
        
            // Balls whose velocity points toward an active goal are left out unless stopped.
            List<BallItem> yourBalls = NonEnteringBalls();
            Debug.Log("ball count : " + yourBalls.Count);

            if (yourBalls.Count == 0)
            {
                return TargetType.None;
            }

            // The current target is kept while it stays in the list, so the chosen ball does not
            // change from tick to tick; otherwise the nearest ball is chosen.
            targetBall = yourBalls.Contains(targetBall)
                ? targetBall
                : SelectBestBall(yourBalls);
        
            if (targetBall != null)
            {
                // targetHole is refreshed only when the timer allows and a goal is active, so
                // otherwise the stand point uses the last chosen hole.
                if (_refreshRateOptimalDirGoal <= 0f && aiController.GetActiveGoals().Count > 0)
                {
                    GetOptimalDirToGoal();
                }
            
                // The stand point lies on the line from targetHole through the ball, 1.75 units
                // past the ball. Example: hole at (10,0,0) and ball at (4,0,0) give refDir (6,0,0)
                // and targetPos (2.25,0,0), so a push from there moves the ball toward the hole.
                Vector3 refDir = targetHole - targetBall.transform.position;
            
                var extendedDistance = 1.75f;

                targetPos = targetBall.transform.position - refDir.normalized * extendedDistance;

                // Each active trap hole whose 4-unit square is crossed by the line from player to
                // stand point pushes targetPos 4 units further from that trap's center. Traps are
                // handled in list order, and earlier ones are not checked again after a later
                // push.
                foreach (Hole stageTrapsHole in aiController.GetActiveTrapHoles())
                {
                    if (IsLineIntersectingBox(player.transform.position,targetPos,
                            stageTrapsHole.transform.position, 4f))
                    {
                        targetPos = AdjustTargetPosition(targetPos,
                            stageTrapsHole.transform.position);
                    }
                }

                // y is fixed after the trap pushes because those can change it.
                targetPos.y = 0.5f;
                Debug.DrawLine(player.transform.position, targetPos, Color.red);
                return TargetType.Ball;
            }
            // Reached only when no listed ball is within 1000 units and no earlier target was set.
            SetRandomPosAsNewTarget();
            return TargetType.None;
        }

        public List<BallItem> NonEnteringBalls()
        {
            List<BallItem> reachableBall = new();

            var balls = aiController.GetYourBallOnStage();

            foreach (var ball in balls)
            {
                var vel = ball.BallController.GetTheoriticalVelocity();
                var pos = ball.transform.position;
                
                // A ball is kept when its velocity doesn't point toward any active goal, or when
                // its speed state is Stop whatever its direction.
                if (!IsBallHeadingToAnyHole(pos,vel) || ball.BallSpeedState.speedState == SpeedState.Stop)
                {
                    reachableBall.Add(ball);
                }
            }
            return reachableBall;
        }
        
        private void prematureEndRoll(BallItem targetBall)
        {
            
            // Called only while rolling with no target. Each axis is compared by sign alone, and a
            // zero component is neither sign, so it never makes an axis opposite.
            float ballDirX = targetBall.BallController.GetTheoriticalVelocity().x;
            float ballDirZ = targetBall.BallController.GetTheoriticalVelocity().z;
            float ballPosX = targetBall.transform.position.x;
            float ballPosZ = targetBall.transform.position.z;
            
            float dirX = player.playerController.GetTheoriticalVelocity().x;
            float dirZ = player.playerController.GetTheoriticalVelocity().z;
            float playerPosX = player.transform.position.x;
            float playerPosZ = player.transform.position.z;

            float xThreshold = 1.5f;
            float zThreshold = 1.5f;

            bool isXOpposite =
                (ballDirX > 0 && dirX < 0) ||
                (ballDirX < 0 && dirX > 0);
            
            bool isZOpposite =
                (ballDirZ > 0 && dirZ < 0) ||
                (ballDirZ < 0 && dirZ > 0);

            // Ball and player move in opposite directions along x and the ball lies within 1.5
            // units of the player on z; the press then ends the roll. Example: ball vx 2, player
            // vx -3, ball z 5, player z 4 match.
            if (isXOpposite && ballPosZ < (playerPosZ + zThreshold) &&
                ballPosZ > (playerPosZ - zThreshold))
            {
                aiController.QuickPressRoll();
                return;
            }

            // Same test with the axes swapped; the first match returns, so at most one press is
            // sent.
            if (isZOpposite && ballPosX < (playerPosX + xThreshold) &&
                ballPosX > (playerPosX - xThreshold))
            {
                aiController.QuickPressRoll();
                return;
            }
        }
    
        private void RollingHandler(TargetType targetType)
        {
            // With no target, a roll ends once tStandUp allows it; the remaining checks need a
            // target.
            if (targetType == TargetType.None &&
                player.CurrentState() == PlayerState.Rolling && tStandUp <= 0f)
            {
                aiController.QuickPressRoll();
                isRolling = false;
                return;
            }

            if (targetType == TargetType.None)
            {
                return;
            }
            // Besides the distance, starting a roll needs the roll timer expired and no kick-state
            // change in the last second.
            if (player.CurrentState() != PlayerState.Rolling &&
                Vector3.Distance(player.transform.position, targetPos) >= distanceToRoll)
            {
                if (tRoll <= 0 && timeSinceLastKickForRoll <= 0)
                {
                    aiController.QuickPressRoll();
                    isRolling = true;
                }
            }
            else if (player.CurrentState() == PlayerState.Rolling &&
                     Vector3.Distance(player.transform.position, targetPos) <
                     distanceToStandUp && tStandUp <= 0)
            {
                // Stands up once inside distanceToStandUp; the same press that starts a roll ends
                // it here because the player is already rolling.
                aiController.QuickPressRoll();
            }
        }
        
        private void HandleTargetType(TargetType targetType)
        {
            switch (targetType)
            {
                case TargetType.Ball:
                    UpdateJoystickDirBasedOnTarget();
                    break;
                case TargetType.None:
                    // The fallback wander lasts 0.2 to 0.4 seconds and switches the strategy to
                    // Wander, so the next ticks run the Wander branch until it ends and clears
                    // hasSetRandomPos.
                    if (hasSetRandomPos == false)
                    {
                        Wander(true, 0.2f, 0.4f);
                        hasSetRandomPos = true;
                    }

                    // A random point within 4 units is replaced once, and the new point is not
                    // checked again.
                    if (Vector3.Distance(targetPos, player.transform.position) < 4f)
                    {
                        SetRandomPosAsNewTarget();
                    }
                
                    UpdateJoystickDirBasedOnTarget();
                    break;
            }
        }

         private bool IsBallHeadingToHole(Vector3 ballPosition, Vector3 ballVelocity, Vector3 holePosition)
        {
            Vector3 dirToHole = (holePosition - ballPosition).normalized;
            Vector3 ballDir = ballVelocity.normalized;

            return Vector3.Dot(dirToHole, ballDir) > dotThreshold;
        }
        
        private bool IsBallHeadingToAnyHole(Vector3 ballPosition, Vector3 ballVelocity)
        {
            // Balls are tested against active goals, while IsPlayerHeadingToAnyHole tests players
            // against active holes.
            var holes = aiController.GetActiveGoals();
            bool isEntering = false;
            foreach (var hole in holes)
            {
                if (IsBallHeadingToHole(ballPosition,ballVelocity,hole.transform.position))
                {
                    isEntering= true;
                }
            }
        
            return isEntering;
        }

        /// <summary>
        /// This is a slab test on x and z, the plane the AI moves in. A segment parallel to an axis
        /// divides by zero, which gives infinities or NaN.
        /// </summary>
        bool IsLineIntersectingBox(Vector3 lineStart, Vector3 lineEnd, Vector3 boxCenter, float radius)
        {
            // Calculate the min and max points of the box
            float minX = boxCenter.x - radius;
            float maxX = boxCenter.x + radius;
            float maxZ = boxCenter.z + radius;
            float minZ = boxCenter.z - radius;

            // X-Axis overlap test
            float tMin = (minX - lineStart.x) / (lineEnd.x - lineStart.x);
            // radius is half the side of a square, not a circle's radius. t is a position along
            // the line, with 0 at lineStart and 1 at lineEnd; no clamp to 0..1 is applied, so the
            // test covers the whole line through both points.
            float tMax = (maxX - lineStart.x) / (lineEnd.x - lineStart.x);
            // Swaps so that tMin is the entry and tMax the exit when the line runs toward negative
            // x.
            if (tMin > tMax)
            {
                var temp = tMin;
                tMin = tMax;
                tMax = temp;
            }

            // Z-Axis overlap test
            float tzMin = (minZ - lineStart.z) / (lineEnd.z - lineStart.z);
            float tzMax = (maxZ - lineStart.z) / (lineEnd.z - lineStart.z);
            if (tzMin > tzMax)
            {
                var temp = tzMin;
                tzMin = tzMax;
                tzMax = temp;
            }

            // Check for overlap in both axes
            if ((tMin > tzMax) || (tzMin > tMax))
            {
                // The two t ranges are disjoint when one ends before the other begins. Example:
                // start (0,0,0), end (10,0,10), center (5,0,5), radius 4 gives 0.1 to 0.9 on both
                // axes, so the result is true.
                return false;
            }

            return true;
        }
        private Vector3 AdjustTargetPosition(Vector3 targetPos, Vector3 obstacleCenter)
        {
            // Calculate a new target position slightly shifted
            float adjustmentFactor = 4f;
            // If the target sits exactly on the obstacle center, the direction is zero and the
            // target comes back unchanged.
            Vector3 direction = (targetPos - obstacleCenter).normalized;
            return targetPos + direction * adjustmentFactor;
        }

        private void HandleKickState()
        {
            switch (currentKickState)
            {
                case KickState.PreparingToKick:
                    // PreparingToKick, Aim and Release each take one call, so the release comes at
                    // least two full ticks after the press.
                    aiController.PressKick();
                    previousKickState = currentKickState;
                    currentKickState = KickState.Aim;
                    timeSinceLastKickForRoll = 1f;
                    timeLeftToAim = aimTimeAfterKick;
                    currentRandomness = Random.Range(-randomness,randomness);
                    break;
            
                case KickState.Aim:
                    // With no ball caught after the press, the next call releases; this call still
                    // runs the aiming below.
                    if (player.playerKick.currentBallHit == null)
                    {
                        previousKickState = currentKickState;
                        currentKickState = KickState.Release;
                        timeSinceLastKickForRoll = 1f;
                    }

                    // Offsets the start-of-tick decrement, so the kick cooldown does not run down
                    // while aiming.
                    timeSinceKickForKick += TimeData.TickRate;
                
                        timeLeftToAim -= TimeData.TickRate;
                        if (timeLeftToAim > 0)
                        {
                            // Aiming needs an active goal, and GetOptimalDirToGoal also updates
                            // targetHole. Only x and z of the goal direction are used, rotated by
                            // this kick's offset.
                            if (aiController.GetActiveGoals().Count > 0)
                            {
                                 Vector3 newDir = GetOptimalDirToGoal();
                                 Vector2 normalizedDirect = new Vector2(newDir.x, newDir.z).normalized;
                            
                                 if (randomness != 0)
                                 {
                                    normalizedDirect = MathUtils.Rotate(normalizedDirect,currentRandomness);
                                 }
                                 
                                 aiController.GiveJoystickInput(normalizedDirect);        
                            }
                            
                        }

                        else
                        {
                            previousKickState = currentKickState;
                            currentKickState = KickState.Release;
                            timeSinceLastKickForRoll = 1f;
                        }

                    break;
        
                case KickState.Release:
                    // The state goes straight back to None, so the next full tick can target again
                    // and start another kick once the cooldown allows.
                    aiController.ReleaseKick();
                    currentKickState = KickState.None;
                    break;
            }

        }
        
        public Vector3 GetOptimalDirToGoal()
        {
            var goalHoles = aiController.GetActiveGoals();

            // Callers check that a goal is active first: with none, the index below stays -1 and
            // cannot be used as an index.
            Vector3 previousDirection = player.playerController.CurrentDirection;

            // While a ball is caught, the reference becomes the player-to-ball direction, so the
            // chosen goal is the one most in line with that ball.
            if (player.playerKick.currentBallHit != null)
            {
                previousDirection = player.playerKick.currentBallHit.transform.position -
                                    player.transform.position;
            }

            int indexOfClosestHole = -1;
            float smallestAngle = 1000f;

            for (int i = 0; i < goalHoles.Count; i++)
            {
                // Vector3.Angle returns 0 to 180 degrees, so the first goal always replaces the
                // 1000 start; ties keep the earlier goal.
                float angleToGoal = Vector3.Angle((goalHoles[i].transform.position - player.transform.position),
                    previousDirection);
            
                if (angleToGoal < smallestAngle)
                {
                    smallestAngle = angleToGoal;
                    indexOfClosestHole = i;
                }
            }

            targetHole = goalHoles[indexOfClosestHole].transform.position;
            // The returned vector is not normalized; its length is the distance to the goal.
            return goalHoles[indexOfClosestHole].transform.position - player.transform.position;
        }

        private bool IsWithinXDegrees(GameObject character, GameObject ball, float degree, float multiplicator)
        {
            // Measures the angle between the ball's right axis, or its left when multiplicator is
            // positive, and the direction from ball to character, converts it from radians to
            // degrees and compares it with degree.
            var right =  ball.transform.right;

            if (multiplicator>0)
            {
                right = -right;
            }
            
            var directionFromBallToCharacter = -ball.transform.position + character.transform.position;
            directionFromBallToCharacter.Normalize();

            var angleBetween = Mathf.Acos(Vector3.Dot(right, directionFromBallToCharacter));
            
            return angleBetween*(180/Mathf.PI) <= (degree);
        }
    

        public BallItem SelectBestBall(List<BallItem> yourBalls)
        {
            // Writes the nearest ball into the targetBall field as it goes and returns that field;
            // when no ball is closer than 1000 units, the field keeps its previous value.
            float smallestDistance = 1000f;

            for (int i = 0; i < yourBalls.Count; i++)
            {
                if (Vector3.Distance(yourBalls[i].transform.position, player.transform.position) < smallestDistance)
                {
                    smallestDistance = Vector3.Distance(yourBalls[i].transform.position, player.transform.position);
                    targetBall = yourBalls[i];
                }
            }

            return targetBall;
        }

        public void UpdateJoystickDirBasedOnTarget()
        {
             // Only x and z steer; at the target itself the direction is zero.
             Vector3 dir = targetPos- player.transform.position;
             Vector2 normalizedDir = new Vector2(dir.x, dir.z).normalized;

             aiController.GiveJoystickInput(normalizedDir);
        }

        public void UpdateJoystickDirBasedOnHole()
        {
            // Steers toward the first of the AI's own active holes; with none, no input is given.
            var holes = aiController.GetYourActiveHoles();
            if (holes.Count > 0)
            {
                Vector3 dir = holes[0].transform.position - player.transform.position;
                Vector2 normalizedDir = new Vector2(dir.x, dir.z).normalized;

                aiController.GiveJoystickInput(normalizedDir);
            }
        }
    
        [ContextMenu("GetRandomPosOnStage")]
        public void SetRandomPosAsNewTarget()
        {
            targetPos = aiController.GetRandomStagePos();
        }
        
        /// <summary>
        /// Closest grounded other player; null when none qualify. The 1000 starting value is
        /// replaced by the first match.
        /// </summary>
        public PlayerItem GetClosestPlayer()
        {
            var players = LevelManagerServer.Instance.PlayersItem;
            PlayerItem closestPlayer = null;
            float smallestDistance = 1000f;
            
            for (int i = 0; i < players.Count; i++)
            {
                if (player != players[i] && players[i].ItemController.Grounded)
                {
                    if (closestPlayer == null)
                    {
                        closestPlayer = players[i];
                        smallestDistance = Vector3.Distance(players[i].transform.position, player.transform.position);
                    }
                    else if (closestPlayer != null &&Vector3.Distance(players[i].transform.position, player.transform.position) < smallestDistance)
                    {
                        smallestDistance =  Vector3.Distance(players[i].transform.position, player.transform.position);
                        closestPlayer = players[i];
                    }
                }
            }

            return closestPlayer;
        }
    
        public PlayerItem GetRandomPlayer()
        {
            var players = LevelManagerServer.Instance.PlayersItem;
            List<PlayerItem> playersAlive = new List<PlayerItem>();
            
            for (int i = 0; i < players.Count; i++)
            {
                // Candidates are grounded players other than this one.
                if (player != players[i] && players[i].ItemController.Grounded)
                {
                    playersAlive.Add(players[i]);
                }
            }

            if (playersAlive.Count == 0)
            {
                return null;
            }

            // The int overload of Random.Range excludes its upper bound, so each candidate is
            // equally likely.
            var index = Random.Range(0, playersAlive.Count);

            return playersAlive[index];
        }
    
        protected override void OnStateChange()
        {
            var state = player.CurrentState();
            var previousState = player.PreviousState();
            
            if (state == PlayerState.Idle)
            {    
                // Re-targets when the player comes to Idle after being stunned, after rolling or
                // after an impact. The kick state is set straight to None, skipping the Release
                // step.
                if (previousState == PlayerState.Stunned || 
                    previousState == PlayerState.Rolling || 
                    shouldStandUp)
                {
                    SetNewTargetPool();
                    UpdateJoystickDirBasedOnTarget();
                    shouldRoll = true;
                    shouldStandUp = false;
                    currentKickState = KickState.None;
                }
            }
        }
    
        public void OnEnable()
        {
            // Raises shouldRoll again each time the component is enabled.
            Reset();       
        }

    }
}
