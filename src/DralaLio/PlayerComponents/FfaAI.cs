/*
 * Drives an AI player in free-for-all by turning each Tick into joystick, roll and kick inputs on
 * its AIController. Each Tick first counts down a set of timers, then runs the Spike branch (get
 * behind the nearest spike ball and kick it toward a target player), the Wander branch (head for
 * random stage points for a random time) or, otherwise, the attack logic (pick a player not headed
 * into a hole, stand behind it relative to a chosen hole, and kick). A kick runs across several
 * ticks as press, aim, then release, and backs out into a short wander if no ball is held.
 * Initialize jitters the two kick thresholds around their current values, so difficulty data
 * applied before it sets the centre of that range.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace DralaLio.PlayerComponents
{
    public class FfaAI : AIBrain
    {
        public int difficultyLevel;

        public int tickCount = 0;
        public bool shouldRoll;
        /// <summary>
        /// Raised by OnImpact and read by OnStateChange, which forces a retarget on the next switch
        /// to Standing and then clears it.
        /// </summary>
        public bool shouldStandUp;
        /// <summary>
        /// Ground point the AI steers toward and measures the kick distances against; the spike and
        /// attack paths force its y to 0.5.
        /// </summary>
        public Vector3 targetPos;
        /// <summary>
        /// The player the AI tries to knock into a hole; SelectBestPlayer also overwrites it as a
        /// side effect.
        /// </summary>
        public PlayerItem targetPlayer;
        /// <summary>
        /// While true, it blocks the closeForKickThreshold kick trigger in the attack path but not
        /// the veryCloseThreshold one.
        /// </summary>
        public bool isTargetingSecondaryTarget;


        /// <summary>
        /// Makes the no-target case start a wander only once; it is cleared when a wander's
        /// duration runs out.
        /// </summary>
        private bool hasSetRandomPos;
        private Strategy strategy;
        private KickState previousKickState;
        /// <summary>
        /// None means no kick in progress; any other value makes each tick call the kick handler
        /// until Release sets it back to None.
        /// </summary>
        private KickState currentKickState;
        private float timeSinceLastKick;
        public float spikeTargetProbability = 0.2f;
        private BallComponent.BallItem targetSpikeBall;
        /// <summary>
        /// Counts down during the Aim stage; the kick is released once it is no longer above zero.
        /// </summary>
        private float timeLeftToAim;
        /// <summary>
        /// Kick cooldown: it must be at or below zero for the close-range trigger to start a kick.
        /// During Aim it is raised by one TickRate per tick, cancelling the decrement at the top of
        /// Tick, so it holds steady while aiming.
        /// </summary>
        private float timeSinceKickForKick;

        [Tooltip("degrees of randomness when aiming")]
        public float randomness;  // degrees
        /// <summary>
        /// Angle offset drawn once per kick from [-randomness, randomness] and applied to every aim
        /// input of that kick.
        /// </summary>
        private float currentRandomness;  // degrees
        [SerializeField] private float aimTimeAfterKick = 0.525f;
        [Tooltip("refresh rate of the roll input in seconds")]
        public float refreshRateRoll;  //seconds
        [Tooltip("refresh rate of the standUp input in seconds")]
        public float refreshRateStandUp;  //seconds
        /// <summary>
        /// Countdowns gating roll presses and stand-ups; they are refilled at the end of a full
        /// attack tick once they reach zero.
        /// </summary>
        float tRoll, tStandUp;
        /// <summary>
        /// The first is the countdown, the second its period; the aimed hole is recomputed in
        /// SetNewTargetFFA only when the countdown has reached zero.
        /// </summary>
        public float _refreshRateOptimalDirGoal, refreshRateOptimalDirGoal = 1f;
        /// <summary>
        /// Hole last picked by GetOptimalDirToGoal; it keeps its old value while no holes are
        /// active.
        /// </summary>
        private Vector3 targetHole;
        private int roll_cooldown = 0;
        /// <summary>
        /// Latched result of PlayerVisibilityCheck; only the change from false to true sets
        /// tPlayerReload.
        /// </summary>
        private bool visiblePlayers;
        /// <summary>
        /// Set to 1 at each kick stage; RollingHandler will not start a roll until it counts back
        /// to zero.
        /// </summary>
        private float timeSinceLastKickForRoll;
        /// <summary>
        /// Together these make a band: a standing AI starts rolling at or beyond distanceToRoll
        /// from targetPos, and a rolling one stands up inside distanceToStandUp.
        /// </summary>
        private float distanceToRoll = 4f;
        private float distanceToStandUp = 3f;
        private bool isRolling;
        public float refreshRateKick;
        /// <summary>
        /// Range from which spikeDuration is drawn when the Spike strategy begins.
        /// </summary>
        public float spikeLowerBound = 4;
        public float spikeUpperBound = 6;
        /// <summary>
        /// Range for the short wander that follows a kick abandoned because no ball was held.
        /// </summary>
        private float minBoundForRelease = 0.3f;
        private float maxBoundForRelease = 0.6f;


        /// <summary>
        /// Within this distance of targetPos a kick starts even while the kick cooldown runs, and a
        /// wandering AI picks its next point.
        /// </summary>
        private float veryCloseThreshold;
        private float wanderDelayForRelease;
        private float tPlayerReload;
        public float wanderLowerBound = 2;
        public float wanderUpperBound = 3;
        private bool wandering;
        /// <summary>
        /// Counts down only while wandering; at zero or below the AI returns to Attack.
        /// </summary>
        public float wanderDuration;
        [SerializeField] public float wanderCooldownMax = 4f;
        public Vector3 wanderTarget;
        public float spikeCooldownMax = 10;
        /// <summary>
        /// Cosine limit for "heading to a hole": 0.8 means the velocity must point within about 37
        /// degrees of the hole.
        /// </summary>
        public float dotThreshold = 0.8f;
        /// <summary>
        /// Counts down only outside Spike; once at zero, an attack tick with no kick in progress
        /// rolls spikeProbability.
        /// </summary>
        public float spikeCooldownMeter;
        private float wanderCooldownMeter;
        private float annoyCooldownMeter;
        private float spikeDuration;
        public float spikeProbability = 0.8f;
        [SerializeField] public float wanderProbability = 0.3f;
        public float closeForKickThreshold;

        [Tooltip("Max delay before starting ai behaviour")]
        public float MaxStartDelay;
        /// <summary>
        /// Remaining idle time before Tick does anything; drawn from [0, MaxStartDelay].
        /// </summary>
        private float randomStartDelay;

        [Tooltip("Chance to chose the best target  1 = always chose best target")] 
        public float choseBestTargetChance;

       
        
        public override void Initialize(AIController aiController, AIDifficultyData data)
        {
            base.Initialize(aiController, data);
            shouldRoll = true;
            tRoll = 0f;
            tStandUp = 0f;
           

            // Each threshold becomes a random value within 0.2 of its current one, e.g. 2 becomes
            // something in [1.8, 2.2], drawn once here.
            veryCloseThreshold = Random.Range(veryCloseThreshold - 0.2f, veryCloseThreshold + 0.2f);
            closeForKickThreshold = Random.Range(closeForKickThreshold - 0.2f, closeForKickThreshold + 0.2f);
            randomStartDelay = Random.Range(0f, MaxStartDelay);


            // The meters start full, so neither spike nor wander can begin until a full cooldown
            // has passed.
            wanderCooldownMeter = wanderCooldownMax;
            spikeCooldownMeter = spikeCooldownMax;
        }

        /// <summary>
        /// Copies every tuning value from the difficulty data; the two kick thresholds copied here
        /// are the centres that Initialize later jitters.
        /// </summary>
        public override void InitializeDifficulty(AIDifficultyData data)
        {
            randomness = data.randomness;
            refreshRateRoll = data.refreshRateRoll;
            refreshRateStandUp = data.refreshRateStandUp;
            MaxStartDelay = data.MaxStartDelay;
            choseBestTargetChance = data.choseBestTargetChance;
            wanderLowerBound = data.wanderLowerBound;
            wanderUpperBound = data.wanderUpperBound;
            wanderProbability = data.wanderProbability;
            wanderCooldownMax = data.wanderCooldownMax;
            refreshRateKick = data.refreshRateKick;
            distanceToRoll = data.distanceToRoll;
            distanceToStandUp = data.distanceToStandUp;
            dotThreshold = data.dotThreshold;
            closeForKickThreshold = data.closeForKickThreshold;
            spikeLowerBound = data.spikeLowerBound;
            spikeUpperBound = data.spikeUpperBound;
            spikeCooldownMax = data.spikeCooldownMax;
            spikeProbability = data.spikeProbability;
            veryCloseThreshold = data.veryCloseThreshold;
            minBoundForRelease = data.minBoundForRelease;
            maxBoundForRelease = data.maxBoundForRelease;
        }

        /// <summary>
        /// Also called from OnEnable.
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

        protected override void OnActivateMovement()
        {
            shouldRoll = true;
            // A fresh start delay is drawn each time movement resumes, so Tick idles again before
            // acting.
            randomStartDelay = Random.Range(0f, MaxStartDelay);

        }


        /// <summary>
        /// Targets a random stage point and sets the strategy; the drawn duration is then counted
        /// down by Tick.
        /// </summary>
        void Wander()
        {
            SetRandomPosAsNewTarget();
            strategy = Strategy.Wander;
            wanderDuration = Random.Range(wanderLowerBound, wanderUpperBound);
        }

        /// <summary>
        /// When no spike ball is on stage nothing changes; the end of the attack tick then refills
        /// the expired spike cooldown.
        /// </summary>
        void Spike()
        {
            var spike = GetClosestSpikeBall();
            if (spike == null)
            {
                return;
            }


            Debug.Log("Switched to Spike Strategy");
            strategy = Strategy.Spike;
            spikeDuration = Random.Range(spikeLowerBound, spikeUpperBound);
            targetSpikeBall = spike;
        }

        //every 1/refreshRate sec
        public override void Tick(bool small = false)
        {
            // While the start delay runs, no timer other than this one advances.
            if (randomStartDelay > 0f)
            {
                randomStartDelay -= TimeData.TickRate;
                return;
            }

            // Every countdown advances by one TickRate per call; each stops once it reaches zero
            // or below.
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

            if (_refreshRateOptimalDirGoal > 0f)
            {
                _refreshRateOptimalDirGoal -= TimeData.TickRate;
            }

            if (tPlayerReload > 0f)
            {
                tPlayerReload -= TimeData.TickRate;
            }

            // Each cooldown advances only outside its own strategy, so time spent spiking or
            // wandering does not count toward the next one.
            if (wanderCooldownMeter > 0f && strategy != Strategy.Wander)
            {
                wanderCooldownMeter -= TimeData.TickRate;
            }

            if (spikeCooldownMeter > 0f && strategy != Strategy.Spike)
            {
                spikeCooldownMeter -= TimeData.TickRate;
            }


            if (timeSinceKickForKick > 0f)
            {
                timeSinceKickForKick -= TimeData.TickRate;
            }


            if (strategy == Strategy.Spike)
            {
                spikeDuration -= TimeData.TickRate;
            }

            if (strategy == Strategy.Wander)
            {
                wanderDuration -= TimeData.TickRate;
            }


            // Small ticks only advance timers and make no decisions.
            if (small)
            {
                return;
            }


            // A rolling player that has come to a stop is made to stand up, provided the stand-up
            // timer has expired.
            if (player.BallSpeedState.GetSpeedState() == SpeedState.Still && player.CurrentState() == PlayerState.Rolling && tStandUp <= 0f) //Had to do this due to #114354
            {
                aiController.QuickPressRoll();

            }

            // Spike branch: it ends the tick early, so the attack logic and the timer refills at
            // the end of Tick do not run while spiking.
            if (strategy == Strategy.Spike)
            {
                if (targetSpikeBall == null) //spikeBall has dissapeared
                {
                    Debug.Log("Switched from spike to attack strategy");
                    strategy = Strategy.Attack;
                    return;
                }


                // A target is picked when none is set yet, so the direction calculation below has one.
                if (targetPlayer == null)
                {
                    targetPlayer =  SelectBestPlayer(aiController.GetPlayersOnStage());
                }

                // The AI goes 1.75 units behind the ball on the side away from the target.
                // Example: ball at (0,0,0), target at (5,0,0) gives dir (1,0,0) and targetPos
                // (-1.75,0.5,0).
                Vector3 dir = (targetPlayer.transform.position - targetSpikeBall.transform.position).normalized; 
                float distanceBehindBall = 1.75f;
                targetPos = targetSpikeBall.transform.position - dir * distanceBehindBall;


              
                targetPos.y = 0.5f;
                
                UpdateJoystickDirBasedOnTarget();
                // Because && binds tighter than ||, a kick in progress always continues; a new one
                // starts within closeForKickThreshold only once the kick cooldown has expired.
                if (currentKickState != KickState.None ||
                    Vector3.Distance(player.transform.position, targetPos) <
                    closeForKickThreshold && timeSinceKickForKick <= 0f)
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






                // Once the spike time runs out, the next tick takes the attack path.
                if (spikeDuration <= 0f && strategy == Strategy.Spike)
                {
                    strategy = Strategy.Attack;
                    Debug.Log("Switched from spike to attack strategy");
                }
                return;
            }


            // Wander branch: it keeps steering and picks a new random point each time the current
            // one is reached.
            if (strategy == Strategy.Wander)
            {
                if (Vector3.Distance(player.transform.position, targetPos) < veryCloseThreshold)
                {
                    SetRandomPosAsNewTarget();
                }
                UpdateJoystickDirBasedOnTarget();

                // Clearing hasSetRandomPos lets the no-target case start a wander again later.
                if (wanderDuration <= 0f && strategy == Strategy.Wander)
                {
                    strategy = Strategy.Attack;
                    hasSetRandomPos = false;
                }
                return;
            }

            // New strategies are only considered between kicks. On a failed roll the meter is
            // refilled; on success the change takes effect from the next tick, and this tick still
            // runs the attack logic below.
            if (currentKickState == KickState.None && spikeCooldownMeter <= 0f)
            {
                if (Random.value <= spikeProbability)
                {
                    Spike();
                }
                else
                {
                    spikeCooldownMeter = spikeCooldownMax;
                }

            }

            // If both rolls succeed on the same tick, Wander runs second and its strategy is the
            // one kept.
            if (currentKickState == KickState.None && wanderCooldownMeter <= 0f)
            {
                if (Random.value <= wanderProbability)
                {
                    Wander();
                }
                else
                {
                    wanderCooldownMeter = wanderCooldownMax;
                }

            }

            if (currentKickState == KickState.None)
            {
                if (PlayerVisibilityCheck())
                {
                    if (!visiblePlayers)
                    {
                        visiblePlayers = true;
                        tPlayerReload = Random.Range(1.25f, 1.65f);
                    }
                }
                else
                {
                    visiblePlayers = false;
                }


                TargetType targetType = TargetType.None;
                //check if there are visible players

                if (visiblePlayers) //fixes #113791 which is basically the player being too afraid in ffa mode until only 1 player remains
                {
                    // Without visible players targetType stays None, which makes HandleTargetType
                    // wander and RollingHandler stand the AI up.
                    targetType = SetNewTargetFFA(); 
                }
                HandleTargetType(targetType);
                RollingHandler(targetType);

                // While rolling toward a target player, the roll may be ended early when the paths
                // of the two players cross closely.
                if (targetType == TargetType.Player && player.CurrentState() == PlayerState.Rolling)
                {
                    prematureEndRoll(targetPlayer);
                }

            }

            // Same trigger as in the spike path, with the extra condition that no secondary target
            // is set.
            if ((currentKickState != KickState.None ||
                 Vector3.Distance(player.transform.position, targetPos) < closeForKickThreshold &&
                 !isTargetingSecondaryTarget && timeSinceKickForKick <= 0f))
            {
                if (currentKickState == KickState.None)
                {
                    currentKickState = KickState.PreparingToKick;
                }
                    

                    HandleKickState();
                }
            else if (Vector3.Distance(player.transform.position, targetPos) < veryCloseThreshold)
            {
                if(currentKickState == KickState.None)
                {
                    currentKickState = KickState.PreparingToKick;
                }
                

                HandleKickState();
            }


            // Each timer is refilled as soon as it is found expired, whether or not the input it
            // gates was used this tick, so for example roll presses happen at most once per
            // refreshRateRoll.
            if (tStandUp <= 0f)
            {
                tStandUp = refreshRateStandUp;
            }

            if (tRoll <= 0f)
            {
                tRoll = refreshRateRoll;
            }

            if (wanderCooldownMeter <= 0f)
            {
                wanderCooldownMeter = wanderCooldownMax;
            }

            if (spikeCooldownMeter <= 0f)
            {
                spikeCooldownMeter = spikeCooldownMax;
            }

            if (_refreshRateOptimalDirGoal <= 0f)
            {
                _refreshRateOptimalDirGoal = refreshRateOptimalDirGoal;
            }

            // Refilled only on attack ticks, so during Spike the kick cooldown stays at zero once
            // it has expired.
            if (timeSinceKickForKick <= 0f)
            {
                timeSinceKickForKick = refreshRateKick;
            }
        }

        /// <summary>
        /// The same press, aim and release sequence as HandleKickState, but it aims straight at
        /// targetPlayer with no random offset.
        /// </summary>
        private void HandleKickStateForSpike()
        {
            switch (currentKickState)
            {
                case KickState.PreparingToKick:

                    Vector3 direction = targetPlayer.transform.position - player.transform.position;

                    Vector2 normalizedDirection = new Vector2(direction.x, direction.z).normalized;




                    // The press happens on this tick; aiming starts on the next one.
                    aiController.PressKick();
                    previousKickState = currentKickState;
                    currentKickState = KickState.Aim;
                    timeSinceLastKickForRoll = 1;
                    timeLeftToAim = aimTimeAfterKick; // set time to aim after kick
                  

                    break;

                case KickState.Aim:
                    if (player.playerKick.currentBallHit == null) //if we are past the point of no-return (kicking the ball in this scenario) exit early
                    {
                        aiController.ReleaseKick();
                        // An abandoned kick switches to a brief wander, which also ends the Spike
                        // strategy.
                        SetRandomPosAsNewTarget();
                        strategy = Strategy.Wander;
                        wanderDuration = Random.Range(minBoundForRelease, maxBoundForRelease);
                        currentKickState = KickState.None;
                        timeSinceLastKickForRoll = 1;
                        break;
                    }

                    timeSinceKickForKick += TimeData.TickRate;

                    timeLeftToAim -= TimeData.TickRate;
                    if (timeLeftToAim > 0) // if we set an aim time after kick
                    {
                        // The stick is steered toward the player only while some hole is active;
                        // otherwise no aim input is given.
                        if (aiController.GetActiveHoles().Count > 0)
                        {


                            Vector3 toTargetPlayer = targetPlayer.transform.position - player.transform.position;

                            Vector2 dirToTargetPlayer = new Vector2(toTargetPlayer.x, toTargetPlayer.z).normalized;

                            aiController.GiveJoystickInput(dirToTargetPlayer);

                        }
                    }
                    else
                    {
                        // Release happens on the following tick. Example with a TickRate of 0.1:
                        // 0.525 leaves 0.425 down to 0.025 over five steering ticks, and the sixth
                        // reaches -0.075 and switches.
                        previousKickState = currentKickState;
                        currentKickState = KickState.Release;
                        timeSinceLastKickForRoll = 1;
                    }

                    break;

                case KickState.Release:
                    aiController.ReleaseKick();
                    currentKickState = KickState.None;
                    break;
            }
        }

        /// <summary>
        /// Stands the AI up when the two velocities oppose on one axis and the players are within
        /// 1.5 on the other. Example: the enemy moves +x, the AI moves -x, and their z differ by
        /// 1.0, so roll is pressed. A zero velocity component never counts as opposite.
        /// </summary>
        private void prematureEndRoll(PlayerItem targetPlayer)
        {


            //check velocity directions for either player
            //check if oppposite
            // check distance for either x or z axis depending on opposite velocity


            float velXiaE = targetPlayer.playerController.GetTheoriticalVelocity().x;
            float velZiaE = targetPlayer.playerController.GetTheoriticalVelocity().z;
            float xiaE = targetPlayer.transform.position.x;
            float ziaE = targetPlayer.transform.position.z;

            float velXme = player.playerController.GetTheoriticalVelocity().x;
            float velZme = player.playerController.GetTheoriticalVelocity().z;
            float xme = player.transform.position.x;
            float zme = player.transform.position.z;


            float maxThreshold = 1.5f;
            float distanceThresholds = 1.5f;

            bool isVxOpposite = (velXiaE > 0 && velXme < 0) || (velXiaE < 0 && velXme > 0);
            bool isVzOpposite = (velZiaE > 0 && velZme < 0) || (velZiaE < 0 && velZme > 0);

            

            if (isVxOpposite && (ziaE < zme + distanceThresholds && ziaE > zme - distanceThresholds))
            {
                aiController.QuickPressRoll();
            }
            else if (isVzOpposite && (xiaE < xme + maxThreshold && xiaE > xme - maxThreshold))
            {
                aiController.QuickPressRoll();
            }


        }

        private BallComponent.BallItem GetClosestSpikeBall()
        {
            // Linear scan for the nearest spike ball; it returns null for an empty list, and on
            // equal distances the earlier ball wins.
            List<BallComponent.BallItem> balls = aiController.GetOnlySpikeOnStage();
            BallComponent.BallItem closestBall = null;
            float minDistance = float.MaxValue;

            foreach (BallComponent.BallItem ball in balls)
            {
                float distance = Vector3.Distance(player.transform.position, ball.transform.position);
                if (distance < minDistance)
                {
                    minDistance = distance;
                    closestBall = ball;
                }
            }

            return closestBall;
        }


        /// <summary>
        /// True as soon as any player on stage is above y = 0 and not invincible.
        /// </summary>
        private bool PlayerVisibilityCheck()
        {
            List<PlayerItem> otherPlayers = aiController.GetPlayersOnStage();
            if (otherPlayers.Count > 0)
            {


                foreach (PlayerItem p in otherPlayers)
                {
                   

                    if (p.transform.position.y > 0f && !p.IsInvincible())
                    {
                        return true;
                    }

                }
            }
            return false;
        }

        /// <summary>
        /// Returns Player with targetPos behind the chosen player, or None after possibly picking a
        /// new random point when there is no candidate.
        /// </summary>
        public TargetType SetNewTargetFFA()
        {
            List<PlayerItem> possibleTargetPlayers = NonEnteringPlayers();

            // if all players are heading towards a hole, wander to a random position instead
            if (possibleTargetPlayers.Count == 0)
            {


                // With no candidates, a new random point is taken only when the current one is
                // within 3 units.
                if (Vector3.Distance(transform.position, targetPos) <= 3)
                {
                    SetRandomPosAsNewTarget();
                }

                return TargetType.None;
            }

            //if the current target player is still the best choice and distance is <= 4 then dont change the target player
            //the current target is read first, as SelectBestPlayer sets targetPlayer
            if (targetPlayer == (possibleTargetPlayers.Contains(targetPlayer) ? targetPlayer : SelectBestPlayer(possibleTargetPlayers)) && Vector3.Distance(transform.position, targetPos) <= 4)
            {

                // This early return keeps the targetPos computed on an earlier tick.
                return TargetType.Player;
            }

            // The current target is kept while it is still a candidate; otherwise the nearest
            // candidate is chosen.
            targetPlayer = possibleTargetPlayers.Contains(targetPlayer) ? targetPlayer : SelectBestPlayer(possibleTargetPlayers);


            if (targetPlayer != null)
            {
               

                //get optimal dir to goal only if a certain amount of fixed frames has occured
                if (_refreshRateOptimalDirGoal <= 0F)
                {
                    GetOptimalDirToGoal(); // gets which hole
                }

           

                //calcuate the position to kick the target player into the targetHole(local space)
                Vector3 targetDirection = (targetHole - targetPlayer.transform.position).normalized; //this direction is pointing from the player to the hole
                float distanceBehindPlayer = 1.75f;
                // The stand point is 1.75 units behind the player, on the side away from the hole.
                // Example: player at (0,0,0), hole at (10,0,0) gives (-1.75,0,0) before y is set.
                targetPos = targetPlayer.transform.position - targetDirection * distanceBehindPlayer;

                // Each trap whose square of half-width 4 meets the line to targetPos pushes
                // targetPos 4 units further from that trap's centre.
                foreach (var trap in aiController.GetActiveTrapHoles())
                {
                    if (IsLineIntersectingBox(player.transform.position, targetPos, trap.transform.position,
                            4f)) // so we dont kick the ball into a trap accidentally
                    {
                        targetPos = AdjustTargetPosition(targetPos, trap.transform.position);
                    }
                }

                targetPos.y = 0.5f;

                Debug.DrawLine(player.transform.position, targetPos, Color.red);
                return TargetType.Player;
            }
            // Reached only when no player could be selected.
            SetRandomPosAsNewTarget();


            return TargetType.None;
        }

        /// <summary>
        /// Candidates are the stage players not judged to be falling into a hole; the loop variable
        /// shadows the player field.
        /// </summary>
        public List<PlayerItem> NonEnteringPlayers()
        {
            List<PlayerItem> players = aiController.GetPlayersOnStage();
            List<PlayerItem> nonTargetedPlayers = new List<PlayerItem>();

            // Check each player for potential collisions or entries into holes
            foreach (var player in players)
            {
                Vector3 playerVelocity = player.playerController.GetTheoriticalVelocity();
                Vector3 playerPosition = player.transform.position;
                bool isPlayerStunned = player.CurrentState() == PlayerState.Stunned;
                // Only stunned players can be excluded, because IsPlayerHeadingToAnyHole also
                // requires the stun flag.
                if (!IsPlayerHeadingToAnyHole(playerPosition, playerVelocity, isPlayerStunned))
                {
                    nonTargetedPlayers.Add(player);
                }
            }



            return nonTargetedPlayers;
        }

        /// <summary>
        /// With no target, a rolling AI stands up; with a target, the distance band and timers
        /// decide whether to start or stop rolling.
        /// </summary>
        private void RollingHandler(TargetType targetType)
        {
            //if the ai has no current target player or should be avoiding the hole
            if (targetType == TargetType.None && player.CurrentState() == PlayerState.Rolling && tStandUp <= 0f)
            {
                aiController.QuickPressRoll();
                isRolling = false;
                return;
            }

            if (targetType == TargetType.None)
            {
                return;
            }

            //if the ai is standing, should press roll and distance is not very close
            if (player.CurrentState() != PlayerState.Rolling && Vector3.Distance(player.transform.position, targetPos) >= distanceToRoll)
            {


                // A roll starts only when both the roll refresh timer and the post-kick block have
                // expired.
                if (tRoll <= 0f && timeSinceLastKickForRoll <= 0f)
                {
                    aiController.QuickPressRoll();
                    isRolling = true;
                    return;
                }
            }
            //if the ai is rolling, should stand up and distance is close
            else if (player.CurrentState() == PlayerState.Rolling && Vector3.Distance(player.transform.position, targetPos) < distanceToStandUp
                     && tStandUp <= 0f)
            {
                aiController.QuickPressRoll();
            }

 
        }

        /// <summary>
        /// Turns the target kind into stick input; Idol and Spike give no input here.
        /// </summary>
        private void HandleTargetType(TargetType targetType)
        {
                
            switch (targetType)
            {
                case TargetType.Ball:
                    UpdateJoystickDirBasedOnTarget();
                    break;
                case TargetType.Player:
                    // Within 4 units of a player target the last stick input is left unchanged.
                    if (Vector3.Distance(transform.position, targetPos) <= 4)
                    {
                        break;
                    }


                    UpdateJoystickDirBasedOnTarget(); //added else bc of #118156
                    break;
                case TargetType.Idol:
                case TargetType.Spike:
                    break;
                case TargetType.None:
                    if (hasSetRandomPos == false)
                    {
                        // Wander sets the Wander strategy, so the next full tick goes through the
                        // wander branch.
                        Wander();
                        hasSetRandomPos = true;
                         
                    }

                    if (Vector3.Distance(targetPos, player.transform.position) < 4)
                    {
                        SetRandomPosAsNewTarget();
                    }

                    UpdateJoystickDirBasedOnTarget();

                    break;
            }
        }

        private bool IsPlayerHeadingToHole(Vector3 playerPosition, Vector3 playerVelocity, Vector3 holePosition)
        {
            // Both vectors are unit length, so the dot product is the cosine of the angle between
            // them. A zero velocity normalizes to zero in Unity, which gives a dot of 0.
            Vector3 directionToHole = (holePosition - playerPosition).normalized;
            Vector3 playerDirection = playerVelocity.normalized;
            float dotProduct =
                Vector3.Dot(directionToHole, playerDirection);
            return dotProduct > dotThreshold;
        }

        private bool IsPlayerHeadingToAnyHole(Vector3 playerPosition, Vector3 playerVelocity, bool stunFlag)
        {
            List<Hole> activeHoles = aiController.GetActiveHoles();
            bool isHeadingToAnyHole = false;
            foreach (Hole hole in activeHoles)
            {

                // A hole counts only when the player is also stunned.
                if (IsPlayerHeadingToHole(playerPosition, playerVelocity, hole.transform.position) && stunFlag)
                {
                    isHeadingToAnyHole = true;
                }
            }
            return isHeadingToAnyHole;
        }

        /// <summary>
        /// Slab test: [t1,t2] is the line parameter range inside the x band and [t3,t4] the range
        /// inside the z band; the line meets the square when the two ranges overlap.
        /// </summary>
        private bool IsLineIntersectingBox(Vector3 lineStart, Vector3 lineEnd, Vector3 boxCenter, float radius)
        {
            // The box lies on the ground plane: x and z are its two axes.
            float minX = boxCenter.x - radius;
            float maxX = boxCenter.x + radius;
            float maxZ = boxCenter.z + radius;

            float minZ = boxCenter.z - radius;

            float t1 = (minX - lineStart.x) / (lineEnd.x - lineStart.x);
            float t2 = (maxX - lineStart.x) / (lineEnd.x - lineStart.x);
            if (t1 > t2)
            {
                float temp = t1;
                t1 = t2;
                t2 = temp;
            }

            float t3 = (minZ - lineStart.z) / (lineEnd.z - lineStart.z);
            float t4 = (maxZ - lineStart.z) / (lineEnd.z - lineStart.z);
            if (t3 > t4)
            {
                float temp = t3;
                t3 = t4;
                t4 = temp;
            }

            if (t1 > t4 || t3 > t2)
                return false;

            return true;
        }

        /// <summary>
        /// Moves the point 4 units straight away from the obstacle. Example: target (2,0,0), trap
        /// (0,0,0) gives (6,0,0). A target exactly on the centre normalizes to zero and does not
        /// move.
        /// </summary>
        private Vector3 AdjustTargetPosition(Vector3 targetPos, Vector3 obstacleCenter)
        {
            float outwardDistance = 4.0f;

            Vector3 outwardDirection = (targetPos - obstacleCenter).normalized;

            return targetPos + outwardDirection * outwardDistance;
        }

        /// <summary>
        /// Attack kick: press on one tick, aim at the best hole for aimTimeAfterKick, then release,
        /// with a random angle offset for this kick.
        /// </summary>
        private void HandleKickState()
        {
            switch (currentKickState)
            {
                case KickState.PreparingToKick:
                    // This direction is computed but never used, and only when there is an active hole.
                    if (aiController.GetActiveHoles().Count > 0)
                    {
                        Vector3 direction = aiController.GetActiveHoles()[0].transform.position - player.transform.position;

                        Vector2 normalizedDirection = new Vector2(direction.x, direction.z).normalized;
                    }




                    aiController.PressKick();
                    previousKickState = currentKickState;
                    currentKickState = KickState.Aim;
                    timeSinceLastKickForRoll = 1;
                    timeLeftToAim = aimTimeAfterKick; // set time to aim after kick
                    // Drawn once per kick, so every aim tick uses the same offset.
                    currentRandomness = Random.Range(-randomness, randomness);
                    break;

                case KickState.Aim:
                    if (player.playerKick.currentBallHit == null) //if we are past the point of no-return (kicking the ball in this scenario) exit early
                    {
                        aiController.ReleaseKick();
                        SetRandomPosAsNewTarget();
                        strategy = Strategy.Wander;
                        wanderDuration = Random.Range(minBoundForRelease,maxBoundForRelease);
                        currentKickState = KickState.None;
                        timeSinceLastKickForRoll = 1;
                        break;
                    }

                    timeSinceKickForKick += TimeData.TickRate;

                    this.timeLeftToAim -= TimeData.TickRate;
                    if (timeLeftToAim > 0) // if we set an aim time after kick
                    {
                        if (aiController.GetActiveHoles().Count > 0)
                        {


                            // This also updates targetHole, so the aimed hole can change during
                            // the aim.
                            Vector3 dirToGoal = GetOptimalDirToGoal();



                            Vector2 aimDirection = new Vector2(dirToGoal.x, dirToGoal.z).normalized;



                            if (randomness != 0)
                            {
                                aimDirection = MathUtils.Rotate(aimDirection, currentRandomness);
                            }

                            aiController.GiveJoystickInput(aimDirection);
                        }
                    }
                    else
                    {
                        previousKickState = currentKickState;
                        currentKickState = KickState.Release;
                        timeSinceLastKickForRoll = 1;
                    }

                    break;

                case KickState.Release:
                    aiController.ReleaseKick();
                    currentKickState = KickState.None;
                    break;
            }
        }

        /// <summary>
        /// Chooses the active hole whose bearing from the AI is closest in angle to its kick
        /// direction (toward the held ball when there is one), stores it in targetHole, and returns
        /// the vector to it. With no active holes idx stays -1, targetHole is kept and the kick
        /// direction is returned.
        /// </summary>
        public Vector3 GetOptimalDirToGoal() //simple but suboptimal gets which hole the ai has to aim at so that the current target player goes into the hole
        {
            List<Hole> goalList = aiController.GetActiveHoles();
            Vector3 playerDirection = player.playerController.CurrentDirection;

            if (player.playerKick.currentBallHit != null)
            {
                playerDirection = player.playerKick.currentBallHit.transform.position - player.transform.position;
            }


            int idx = -1;
            // 1000 is above the 180 degree maximum of Vector3.Angle, so the first hole always
            // takes the lead.
            float smallestAngle = 1000;
            for (int i = 0; i < goalList.Count; i++)
            {
                float angle = Vector3.Angle(goalList[i].transform.position -
                                            player.transform.position, playerDirection);
                if (angle < smallestAngle)
                {
                    smallestAngle = angle;
                    idx = i;
                }
            }

            if (idx == -1)
            {
                return playerDirection;
            }

            targetHole = goalList[idx].transform.position;

            return goalList[idx].transform.position - player.transform.position;
        }

        /// <summary>
        /// Picks the nearest player within 1000 units and writes it into targetPlayer. With an
        /// empty list or no player that close, the current targetPlayer is returned unchanged.
        /// </summary>
        public PlayerItem SelectBestPlayer(List<PlayerItem> otherPlayers)
        {
            float shortestDistance = 1000;
            for (int i = 0; i < otherPlayers.Count; i++)
            {
                if (Vector3.Distance(otherPlayers[i].transform.position, player.transform.position) < shortestDistance)
                {
                    shortestDistance = Vector3.Distance(otherPlayers[i].transform.position, player.transform.position);
                    targetPlayer = otherPlayers[i];
                }
            }

            return targetPlayer;
        }

        public void UpdateJoystickDirBasedOnTarget()
        {
            // Only the ground-plane x and z go to the stick; at the target itself the normalized
            // direction is zero.
            Vector3 direction = targetPos - player.transform.position;

            Vector2 normalizedDirection = new Vector2(direction.x, direction.z).normalized;




            aiController.GiveJoystickInput(normalizedDirection);
        }

        public void UpdateJoystickDirBasedOnHole()
        {
            // Steers toward the first hole returned, and gives no input when the list is empty.
            List<Hole> goalList = aiController.GetYourActiveHoles();
            if (goalList.Count > 0)
            {
                Vector3 direction = goalList[0].transform.position - player.transform.position;

                Vector2 normalizedDirection = new Vector2(direction.x, direction.z).normalized;




                aiController.GiveJoystickInput(normalizedDirection);
            }
        }

        /// <summary>
        /// Also available from the component's context menu in the Unity inspector.
        /// </summary>
        [ContextMenu("GetRandomPosOnStage")]
        public void SetRandomPosAsNewTarget()
        {
            targetPos = aiController.GetRandomStagePos();
        }

        /// <summary>
        /// Nearest grounded player other than this one, read from LevelManagerServer; null when
        /// there is none.
        /// </summary>
        public PlayerItem GetClosestPlayer()
        {
            List<PlayerItem> players = SingletonMB<LevelManagerServer>.Instance.PlayersItem;
            PlayerItem closestPlayer = null;
            float shortestDis = 1000;

            for (int i = 0; i < players.Count; i++)
            {
                if (player != players[i])
                {
                    if (players[i].ItemController.Grounded)
                    {
                        // The first grounded player is taken with its distance, and a later one
                        // replaces it only when nearer.
                        if (closestPlayer == null)
                        {
                            closestPlayer = players[i];
                            shortestDis = Vector3.Distance(players[i].transform.position, player.transform.position);
                        }
                        else if (closestPlayer != null &&
                                 Vector3.Distance(players[i].transform.position, player.transform.position) <
                                 shortestDis)
                        {
                            shortestDis = Vector3.Distance(players[i].transform.position, player.transform.position);
                            closestPlayer = players[i];
                        }
                    }
                }
            }

            return closestPlayer;
        }

        /// <summary>
        /// Uniform pick among grounded players other than this one; the int overload of
        /// Random.Range excludes its upper bound, so every index is valid.
        /// </summary>
        public PlayerItem GetRandomPlayer()
        {
            List<PlayerItem> players = SingletonMB<LevelManagerServer>.Instance.PlayersItem;
            List<PlayerItem> otherPlayers = new List<PlayerItem>();
            for (int i = 0; i < players.Count; i++)
            {
                if (player != players[i])
                {
                    if (players[i].ItemController.Grounded)
                    {
                        otherPlayers.Add(players[i]);
                    }
                }
            }

            if (otherPlayers.Count == 0)
            {
                return null;
            }

            // Get a random index from the otherPlayers list
            int randomIndex = UnityEngine.Random.Range(0, otherPlayers.Count);

            // Return the random player
            return otherPlayers[randomIndex];
        }


        /// <summary>
        /// On becoming Standing after a roll, a stun or an impact, it retargets and steers right
        /// away instead of waiting for the next Tick.
        /// </summary>
        protected override void OnStateChange()
        {
            PlayerState currState = player.CurrentState();
            PlayerState prevState = player.PreviousState();

            if (currState == PlayerState.Standing)
            {
                if (prevState == PlayerState.Rolling || prevState == PlayerState.Stunned || shouldStandUp)
                {
                    SetNewTargetFFA();
                    UpdateJoystickDirBasedOnTarget();
                    shouldRoll = true;
                    shouldStandUp = false;
                }
            }
        }

        /// <summary>
        /// Unity calls this each time the component is enabled, which restores shouldRoll.
        /// </summary>
        public void OnEnable()
        {
            Reset();
        }
    }
}
