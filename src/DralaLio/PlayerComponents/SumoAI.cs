/*
 * Drives a computer-controlled sumo player on a fixed tick, turning target choices into joystick
 * directions and single roll-button presses through the AI controller. Each tick counts down the
 * roll, stand-up and wander timers; full ticks then either wander toward random stage points or
 * attack by rolling at a grounded opponent, chosen as the closest or, by chance, a random one. The
 * roll and stand-up flags are set by the impact, respawn and state-change callbacks and consumed
 * in Tick. Wandering starts on the first tick after a positive start delay, or at random each time
 * the wander cooldown runs out, and ends when its duration expires.
 */
using System.Collections.Generic;
using UnityEngine;
namespace DralaLio.PlayerComponents
{
    public class SumoAI : AIBrain
    {
        [SerializeField] private Strategy strategy;
        /// <summary>
        /// Armed by reset, respawn, movement activation and a return to Normal; cleared once a roll
        /// is launched.
        /// </summary>
        public bool shouldRoll;
        /// <summary>
        /// Set by impacts, by reaching the target while rolling, or by the state-change callback;
        /// only acted on while InTheRoll, and cleared when the player is back to Normal.
        /// </summary>
        public bool shouldStandUp;
        public Vector3 targetPos;

        [Tooltip("degrees of randomness when aiming")]
        public float randomness;
        
        [Tooltip("refresh rate of the roll input in seconds")]
        public float refreshRateRoll;
        
        [Tooltip("refresh rate of the standUp input in seconds")]
        public float refreshRateStandUp;
        
        /// <summary>
        /// Countdowns in seconds, reduced by TimeData.TickRate; the roll and stand-up checks run
        /// only when theirs is at or below zero.
        /// </summary>
        private float tRoll;
        private float tStandUp;
        
        [Tooltip("Max delay before starting ai behaviour")]
        public float MaxStartDelay;
        /// <summary>
        /// Works as a flag rather than a timer: Tick never counts it down, and any positive value
        /// triggers one wander on the next tick before being set to -1.
        /// </summary>
        float randomStartDelay;
        
        
        [Tooltip("Chance to chose the best target  1 = always chose best target")]
        public float choseBestTargetChance;

        
        public Vector3 wanderTarget; 
        public float wanderDuration;
        public float wanderLowerBound = 2f;
        public float wanderUpperBound = 3f;
        [SerializeField] public float wanderProbability = 0.3f; //range 0f..1f
        [SerializeField] public float wanderCooldownMax = 4f; //seconds in between wander triggers attempts
        /// <summary>
        /// Counts down only while not wandering; when it reaches zero a wander is attempted and the
        /// meter refills to wanderCooldownMax.
        /// </summary>
        [SerializeField] private float wanderCooldownMeter;
        
        public override void Initialize(AIController aiController, AIDifficultyData aIDifficultyData)
        {
            base.Initialize(aiController, aIDifficultyData);
            shouldRoll = true;
            tRoll = 0;
            tStandUp = 0;
            // With MaxStartDelay of 0 this yields 0, so the first tick skips the opening wander.
            randomStartDelay = Random.Range(0, MaxStartDelay);
            wanderCooldownMeter = wanderCooldownMax;
        }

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
            wanderCooldownMax = aIDifficultyData.wanderCooldownMax;;
        }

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
            // Re-arms the start delay so the next tick begins with a wander instead of an
            // immediate roll.
            randomStartDelay = Random.Range(0, MaxStartDelay);
        }

        
        private void Wander()
        {
            // Wandering steers while standing, so a rolling player first gets the same single
            // press the stand-up branch uses while InTheRoll.
            if (player.CurrentState() == PlayerState.InTheRoll)
            {
                aiController.QuickPressRoll();
            }
            SetRandomPosAsNewTarget();
            strategy = Strategy.Wander;
            wanderDuration = Random.Range(wanderLowerBound, wanderUpperBound);
        }

        public override void Tick(bool small=false)
        {
            // Consumes the whole tick, so the wander's first steering happens on the next full
            // tick.
            if (randomStartDelay > 0)
            {
                Wander();
                randomStartDelay = -1f;
                return;
            }
            
            // Frozen during a wander, so the cooldown only measures time spent attacking.
            if (wanderCooldownMeter > 0 && strategy != Strategy.Wander)
            {
                wanderCooldownMeter -= TimeData.TickRate;
            }
            
            
            if (tRoll>0)
            {
                tRoll = tRoll - TimeData.TickRate;
            }

            if (tStandUp>0)
            {
                tStandUp = tStandUp - TimeData.TickRate;
            }

            if (strategy == Strategy.Wander)
            {
                wanderDuration = wanderDuration - TimeData.TickRate;
            }
            
            // Small ticks only advance timers; all decisions and joystick input wait for a full
            // tick.
            if(small) return;
            
            if (strategy == Strategy.Wander)
            {
                // Reaching within 1.5 units of the wander point picks another, so the player keeps
                // moving until wanderDuration runs out.
                if (Vector3.Distance(player.transform.position, targetPos)<=1.5)
                {
                    SetRandomPosAsNewTarget();
                }
                
                UpdateJoystickDirBasedOnTarget();
                if (wanderDuration <= 0 && strategy == Strategy.Wander)
                {
                    strategy = Strategy.Attack;
                }
                return;
            }
            Debug.DrawLine(player.transform.position,targetPos,Color.red);
            // Near the target: a rolling player is flagged to stand up, a standing one retargets
            // at once.
            if (Vector3.Distance(targetPos, player.transform.position)<1.5&&player.CurrentState()==PlayerState.InTheRoll)
            {
                shouldStandUp = true;
            }
            else if (Vector3.Distance(targetPos, player.transform.position)<1.5&&player.CurrentState()==PlayerState.Normal)
            {
                SetNewTarget();
                UpdateJoystickDirBasedOnTarget();
            }
            
            
            // Launches a roll at most once per refreshRateRoll, since tRoll is refilled below
            // whenever it reaches zero; for example 0.5 seconds at a 0.1 tick rate allows a roll
            // about every fifth tick.
            if (shouldRoll && player.CurrentState() == PlayerState.Normal && tRoll<=0)
            {
                
                SetNewTarget();

                var dir = (targetPos - player.transform.position);
                var newTargetDir = new Vector2(dir.x, dir.z);
                // Aim error is sampled uniformly in [-randomness, randomness]; the tooltip gives
                // it in degrees.
                var randomRot = Random.Range(-randomness, randomness);
                newTargetDir = MathUtils.Rotate(newTargetDir,randomRot);

                var distanceToPlayer = Vector3.Distance(targetPos, player.transform.position);

                dir = new Vector3(newTargetDir.x,dir.y,newTargetDir.y);
                
                // Moves targetPos onto the rotated aim line at the original distance, so later
                // proximity checks use the point actually aimed at rather than the opponent.
                targetPos = player.transform.position + (dir.normalized * distanceToPlayer);

                aiController.GiveJoystickInput(newTargetDir);
                aiController.QuickPressRoll();
                shouldRoll = false;
                shouldStandUp = false;
            }
            else if(shouldStandUp && player.CurrentState() == PlayerState.InTheRoll && tStandUp<=0)
            {
                aiController.QuickPressRoll();
                SetRandomPosAsNewTarget();
                UpdateJoystickDirBasedOnTarget();
            }
            
            if (player.CurrentState()==PlayerState.Normal)
            {
                UpdateJoystickDirBasedOnTarget();
            }

            
            // Timers refill only after the decisions above, so a zero timer allows exactly one
            // check before the next wait.
            if (tStandUp<=0)
            {
                tStandUp = refreshRateStandUp;
            }
            if (tRoll<=0)
            {
                tRoll = refreshRateRoll;
            }

            if (wanderCooldownMeter <= 0)
            {
                // Must run before the meter refills, because ShouldTriggerStartWander itself
                // requires the meter at or below zero.
                ShouldTriggerStartWander();
                wanderCooldownMeter = wanderCooldownMax;
            }
           
        }

        public void ShouldTriggerStartWander()
        {
            // A respawning player never wanders; otherwise the chance per attempt is
            // wanderProbability, e.g. 0.3 starts a wander on roughly three attempts in ten.
            if (wanderCooldownMeter <= 0 && player.CurrentState()!= PlayerState.Respawning && Random.value <= wanderProbability)
            {
                Wander();
            }
        }
        
        private void SetNewTarget()
        {
            PlayerItem target = GetClosestPlayer();

            // With choseBestTargetChance 0.8, a draw of 0.9 replaces the closest player with a
            // random grounded one; 1 always keeps the closest.
            if (Random.Range(0f, 1f) > choseBestTargetChance)
            {
                target = GetRandomPlayer();
            }

            if (target!=null)
            {
                targetPos = target.transform.position;
            }
            else
            {
                // Both lookups use the same filter, so this is reached only when no other player
                // is grounded.
                SetRandomPosAsNewTarget();
            }
        }

        private void UpdateJoystickDirBasedOnTarget()
        {
            // Only the horizontal XZ offset is sent and it is not normalized, so the input's
            // magnitude equals the horizontal distance to the target.
            var dir = (targetPos - player.transform.position);
            var newTargetDir = new Vector2(dir.x, dir.z);
            aiController.GiveJoystickInput(newTargetDir);
        }
        
        [ContextMenu("GetRandomPosOnStage")]
        private void SetRandomPosAsNewTarget()
        {
            targetPos = aiController.GetRandomStagePos();
        }

        public PlayerItem GetClosestPlayer()
        {
            var PlayerItems = LevelManagerServer.Instance.PlayersItem;
            PlayerItem closestPlayer = null;
            // Overwritten by the first grounded candidate, so it never limits the search.
            var distanceLimit = 1000f;
            for (int i = 0; i < PlayerItems.Count; i++)
            {
                if (player!=PlayerItems[i] && PlayerItems[i].ItemController.Grounded)
                {
                    if (closestPlayer == null)
                    {
                        closestPlayer = PlayerItems[i];
                        distanceLimit = Vector3.Distance(PlayerItems[i].transform.position, player.transform.position);
                    }
                    else if(closestPlayer!=null)
                    {
                        // Strict comparison keeps the earlier player in the list when distances
                        // tie.
                        if (Vector3.Distance(PlayerItems[i].transform.position, player.transform.position) < distanceLimit)
                        {
                            distanceLimit = Vector3.Distance(PlayerItems[i].transform.position, player.transform.position);
                            closestPlayer = PlayerItems[i];
                        }
                    }
                }
            }

            return closestPlayer;
        }
        
        public PlayerItem GetRandomPlayer()
        {
            var PlayerItems = LevelManagerServer.Instance.PlayersItem;
            var availablePlayers = new List<PlayerItem>();
            for (int i = 0; i < PlayerItems.Count; i++)
            {
                if (player!=PlayerItems[i] && PlayerItems[i].ItemController.Grounded)
                {
                    availablePlayers.Add(PlayerItems[i]);
                }
            }

            if (availablePlayers.Count==0)
            {
               return null;
            }
            
            // The integer overload of Random.Range excludes the upper bound, so every candidate
            // index is equally likely.
            return availablePlayers[Random.Range(0,availablePlayers.Count)];
        }

        protected override void OnStateChange()
        {
            var currentState = player.CurrentState();
            var prevState = player.PreviousState();
            //if we are standing up but external events (eg got smashed by other) together with the stand up, we 
            //update the target in order to avoid standing, then immediately rolling again.
            if (currentState == PlayerState.Normal)
            {
                // Returning to Normal after respawning or rolling, or with a stand-up pending,
                // retargets and re-arms the roll so the next full tick can launch toward a fresh
                // target.
                if (prevState == PlayerState.Respawning ||  prevState == PlayerState.InTheRoll || shouldStandUp)
                {
                    SetNewTarget();
                    UpdateJoystickDirBasedOnTarget();
                    shouldRoll = true;
                    shouldStandUp = false;
                }
            }
        }

        
        
        public void OnEnable()
        {
            // Only re-arms the roll; timers, wander state and the start delay keep their values
            // until Initialize or movement activation.
            Reset();
        }
    }

   
}
