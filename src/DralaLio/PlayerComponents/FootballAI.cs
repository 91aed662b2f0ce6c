/*
 * Controls one AI player in a ball game by turning per-tick decisions into joystick, roll and kick
 * inputs sent through aiController. Tick first waits out a random start delay and runs down its
 * countdown timers. It then acts on one of three strategies: DefenseFootball patrols spots between
 * the ball and the first of their holes, Wander heads for random stage points, and any other value
 * attacks by steering to a spot behind the ball as seen from the first of your active holes. From
 * the attacking branch, defense or wander start at random whenever a cooldown expires, and when
 * their timers run out both switch back to Attack. Kicks run as a small state machine advanced by
 * one HandleKickState call per tick, and each finished kick ends in a short wander. Callbacks for
 * impacts, state changes, ball removal or scoring and a server sort event change the target or
 * strategy between ticks.
 */
using UnityEngine;
using DralaLio.BallComponent;
using MoreMountains.Tools;
using System.Collections.Generic;


namespace DralaLio.PlayerComponents
{
    /// <summary>
    /// The fields hold tuning values, most of which InitializeDifficulty overwrites, and countdown
    /// timers in seconds that Tick runs down by TimeData.TickRate.
    /// </summary>
    public class FootballAI: AIBrain, MMEventListener<DralaLioEvent>
    {
        public int difficultyLevel = 0;
        public int tickCount;
        
        /// <summary>
        /// Seconds the Aim state keeps steering toward the hole before moving to Release;
        /// InitializeDifficulty does not overwrite it.
        /// </summary>
        [SerializeField] private float aimTimeAfterKick = 1f;
        /// <summary>
        /// A roll is started only when the target is at least this far away; see RollingHandler.
        /// </summary>
        private float distanceToRoll = 4f;
        /// <summary>
        /// While rolling, roll is pressed again to leave the roll once the target is closer than
        /// this.
        /// </summary>
        private float distanceToStandUp = 3f;
        /// <summary>
        /// Lower and upper bounds, in seconds, of the wander that follows every kick release.
        /// </summary>
        private float minBoundForRelease = 0.3f;
        private float maxBoundForRelease = 0.6f;

        /// <summary>
        /// Range for the wander duration drawn in Wander().
        /// </summary>
        public float wanderLowerBound = 2f;
        public float wanderUpperBound = 3f;

        /// <summary>
        /// Seconds between wander chances, counted down only while not wandering.
        /// </summary>
        [SerializeField] public float wanderCooldownMax = 4f;
        /// <summary>
        /// Chance, from 0 to 1, that a wander chance starts wandering; it is compared against
        /// Random.value.
        /// </summary>
        [SerializeField] public float wanderProbability = 0.3f;

        /// <summary>
        /// Range for defenseDelay, the time a defense spell lasts before the strategy returns to
        /// Attack.
        /// </summary>
        public float defenseLowerBound = 5f;
        public float defenseUpperBound = 10f;
        /// <summary>
        /// Range for the lerp factor in SetDefenseTarget, where 0 is the ball's position and 1 is
        /// the first hole from GetTheirHoles.
        /// </summary>
        public float defenseLerpLower = 0.2f;
        public float defenseLerpUpper = 0.9f;
        /// <summary>
        /// Seconds between defense chances, counted down only while not defending.
        /// </summary>
        [SerializeField] public float defenseCooldownMax = 20f;
        [SerializeField] public float defenseProbability = 0.9f;
        /// <summary>
        /// Distance to targetPos, or to the ball during defense, under which a kick is started.
        /// </summary>
        public float closeForKickThreshold = 2.82f;

        /// <summary>
        /// Makes HandleTargetType pick a random roam point only once per stretch without a visible
        /// ball; it is cleared whenever Tick calls SetNewTarget.
        /// </summary>
        bool hasSetRandomPos;
        public bool shouldRoll = false;
        public bool shouldStandUp = false;
        
        //Debug purpose only 
        public Vector3 targetPos;
        /// <summary>
        /// Last ball chosen by SetNewTarget, read by SetDefenseTarget and prematureEndRoll; it
        /// stays null until SetNewTarget has seen a raised ball.
        /// </summary>
        public BallItem targetBall;
        
        /// <summary>
        /// Tick branches on DefenseFootball and Wander and treats any other value, including the
        /// initial one, as attacking.
        /// </summary>
        private Strategy strategy;
        /// <summary>
        /// True while SetNewTarget has picked the side spot. It blocks the closeForKickThreshold
        /// kick trigger in Tick, which leaves only the veryCloseThreshold trigger.
        /// </summary>
        public bool isTargetingSecondaryTarget = false;
        [Tooltip("degrees of randomness when aiming")]
        public float randomness = 0f;
        /// <summary>
        /// Aim offset drawn once per kick in PreparingToKick and applied unchanged on every Aim
        /// tick of that kick.
        /// </summary>
        private float currentRandomness = 0f;

        [Tooltip("refresh rate of the roll input in seconds")]
        public float refreshRateRoll;
        [Tooltip("refresh rate of the standUp input in seconds")]
        public float refreshRateStandUp;
        /// <summary>
        /// tRoll and tStandUp are refilled only at the end of an attacking tick; in the defense and
        /// wander branches they stay at or below zero once they expire.
        /// </summary>
        private float tRoll;
        private float tStandUp;
        /// <summary>
        /// Tracks whether the first stage ball is above y = 0, so the reload delay starts only on
        /// the tick the ball becomes visible.
        /// </summary>
        private bool visibleBall;
        private KickState previousKickState = KickState.None;
        private KickState currentKickState = KickState.None;

        //logic variables
        private float timeLeftToAim;
        /// <summary>
        /// Set to 1 second when a kick starts and when aiming ends; RollingHandler will not start a
        /// roll until it has counted down.
        /// </summary>
        private float timeSinceLastKickForRoll = 0f;
        /// <summary>
        /// Kick cooldown: a new kick by proximity needs it at or below zero, and it is refilled
        /// from refreshRateKick at the end of an attacking tick.
        /// </summary>
        private float timeSinceKickForKick = 0f;
        /// <summary>
        /// Overwritten with refreshRateRoll each time Tick refills the kick cooldown, so the
        /// difficulty value holds only until the first refill.
        /// </summary>
        public float refreshRateKick;

        private bool isRolling = false;
        public bool wanderAfterKick = false;
        /// <summary>
        /// Distance at which a wander or defense point counts as reached and a new one is picked;
        /// while attacking it also starts a kick, whatever the secondary-target flag and kick
        /// cooldown say.
        /// </summary>
        public float veryCloseThreshold;
        private float wanderDelayForRelease;

        /// <summary>
        /// Delay after the ball becomes visible before SetNewTarget is used, drawn from 0.25 to
        /// 0.65 seconds.
        /// </summary>
        private float tBallReload;
       
        private bool wandering = false;
        /// <summary>
        /// Remaining seconds of the current wander; when it reaches zero the strategy goes back to
        /// Attack.
        /// </summary>
        private float wanderDuration = 0f;
        private Vector3 wanderTarget;
        private float wanderCooldownMeter;

        /// <summary>
        /// Remaining seconds of the current defense spell, drawn from defenseLowerBound to
        /// defenseUpperBound when defense starts from the attacking branch.
        /// </summary>
        public float defenseDelay;
        private float defenseCooldownMeter;


        [Tooltip("Max delay before starting ai behaviour")]
        public float MaxStartDelay;
        /// <summary>
        /// Seconds still to wait before Tick does anything, drawn from 0 to MaxStartDelay in
        /// Initialize and in OnActivateMovement.
        /// </summary>
        private float randomStartDelay;

        [Tooltip("Chance to chose the best target  1 = always chose best target")]
        public float choseBestTargetChance;

        /// <summary>
        /// Zeroes the roll and stand-up timers so the first attacking tick may press at once. It
        /// also fills both cooldown meters, so neither defense nor wander can start until a full
        /// cooldown has run down.
        /// </summary>
        public override void Initialize(AIController aiController, AIDifficultyData aIDifficultyData)
        {
            base.Initialize(aiController, aIDifficultyData);
            shouldRoll = true;
            tRoll = 0;
            tStandUp = 0;
            wanderCooldownMeter = wanderCooldownMax;
            defenseCooldownMeter = defenseCooldownMax;
            randomStartDelay = Random.Range(0, MaxStartDelay);
        }

        /// <summary>
        /// Copies tuning values from the difficulty data onto this brain. The cooldown meters are
        /// left unchanged, so new maximums take effect at the next cooldown refill.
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
            closeForKickThreshold = aIDifficultyData.closeForKickThreshold;
            defenseDelay = aIDifficultyData.defenseDelay;
            defenseLowerBound = aIDifficultyData.defenseLowerBound;
            defenseUpperBound = aIDifficultyData.defenseUpperBound;
            defenseLerpLower = aIDifficultyData.defenseLerpLower;
            defenseLerpUpper = aIDifficultyData.defenseLerpUpper;
            defenseCooldownMax = aIDifficultyData.defenseCooldownMax;
            defenseProbability = aIDifficultyData.defenseProbability;
            minBoundForRelease = aIDifficultyData.minBoundForRelease;
            maxBoundForRelease = aIDifficultyData.maxBoundForRelease;
            veryCloseThreshold = aIDifficultyData.veryCloseThreshold;
        }

        public override void Reset(){
            shouldRoll = true;
        }

        /// <summary>
        /// Flags that the next arrival in the GROUND state must retarget; OnStateChange handles the
        /// flag.
        /// </summary>
        protected override void OnImpact(){
            shouldStandUp = true;
        }

        protected override void OnRespawn(){
            shouldRoll = true;
        }


        /// <summary>
        /// Both wander entries replace targetPos with a random stage point. Wander lasts a random
        /// time within the wander bounds, QuickWander a fixed 1 second.
        /// </summary>
        void Wander()
        {
         
            SetRandomPosAsNewTarget();

            strategy = Strategy.Wander;
            wanderDuration = Random.Range(wanderLowerBound, wanderUpperBound);

        }
        void QuickWander()
        {
           
            SetRandomPosAsNewTarget();

            strategy = Strategy.Wander;
            wanderDuration = 1;

        }
        
        /// <summary>
        /// Picks a guard spot on the straight line from targetBall to the first of their holes, at
        /// a random fraction t. It needs targetBall to be set and GetTheirHoles to hold at least
        /// one entry.
        /// </summary>
        void SetDefenseTarget()
        {
            Debug.Log("Entered set defense target Function");
            Vector3 ballPos = targetBall.transform.position;
            Vector3 holePos = aiController.GetTheirHoles()[0].transform.position;
            float t = Random.Range(defenseLerpLower, defenseLerpUpper);
           
            // For example, a ball at (0,0,0), a hole at (10,0,0) and t = 0.3 give (3,0,0), and y
            // is then forced to 0.5.
            targetPos = Vector3.Lerp(ballPos, holePos, t);
            targetPos.y = 0.5f;
            strategy = Strategy.DefenseFootball;
        }
        /// <summary>
        /// Each activation draws a fresh start delay, which Tick waits out before acting again.
        /// </summary>
        protected override void OnActivateMovement()
        {
            shouldRoll = true;
            randomStartDelay = Random.Range(0, MaxStartDelay);
        }
        
        /// <summary>
        /// One decision step: wait out the start delay, run down every timer, then act on the
        /// current strategy. Only the attacking branch reaches the refills at the end, because the
        /// defense and wander branches return early. With small set, only the timers advance.
        /// </summary>
        public override void Tick(bool small = false)
        {
           

            if(randomStartDelay > 0f)
            {
                randomStartDelay-=TimeData.TickRate;
                return;
            }

            // Each countdown below stops once it is at or below zero; the refills happen at the
            // end of an attacking tick.
            if(timeSinceLastKickForRoll > 0)
            {
                timeSinceLastKickForRoll -= TimeData.TickRate;
            }
            //timers
            if(tRoll > 0){
                tRoll -= TimeData.TickRate;
            }
            if(tStandUp > 0){
                tStandUp -= TimeData.TickRate;
            }
            if(tBallReload > 0)
            {
                tBallReload -= TimeData.TickRate;
            }
            // The cooldowns are frozen while their own strategy is active, so time spent wandering
            // or defending does not count toward the next chance.
            if (wanderCooldownMeter > 0 && strategy!=Strategy.Wander) 
            {
                wanderCooldownMeter -= TimeData.TickRate;
            }
            if (defenseCooldownMeter > 0 && strategy!= Strategy.DefenseFootball)
            {
                defenseCooldownMeter -= TimeData.TickRate;
            }
            if(timeSinceKickForKick > 0){
                timeSinceKickForKick -= TimeData.TickRate;
            }

            //Keep
            if(small){
                return;
            }
            //stand up
            if (player.BallSpeedState.GetSpeedState() == SpeedState.SLOW && player.CurrentState() == PlayerState.ROLL && tStandUp <= 0f)
            {
                // A rolling player whose speed state has fallen to SLOW leaves the roll; this
                // check runs in every strategy.
                aiController.QuickPressRoll();
            }

            // Defense: kick the ball if it comes close, otherwise patrol guard spots until
            // defenseDelay runs out.
            if (strategy ==  Strategy.DefenseFootball)
            {
          
                List<BallItem> balls = aiController.GetBallOnStage();
                GameObject ballObject = null;
                if (balls.Count > 0) { 
                    ballObject = aiController.GetBallOnStage()[0].gameObject;
                }

                // A kick starts only when the first stage ball is within closeForKickThreshold of
                // the player and the kick cooldown has expired; the joystick then points at the
                // ball itself rather than at targetPos.
                if (ballObject != null && Vector3.Distance(player.transform.position, ballObject.transform.position) < closeForKickThreshold && timeSinceKickForKick <= 0f) 

                {
                    if (currentKickState == KickState.None){
                        currentKickState = KickState.PreparingToKick;
                    }
                    var jDir = ballObject.transform.position - player.transform.position;
                    var sqrDirNormalized = new Vector2(jDir.x, jDir.z).normalized;
                    aiController.GiveJoystickInput(sqrDirNormalized);
                    HandleKickState();
                }
                else if (currentKickState != KickState.None) 
                {
                    if (currentKickState == KickState.None)
                    {
                        currentKickState = KickState.PreparingToKick;
                    }
                    HandleKickState();
                }
                else
                {
                    // On reaching the guard spot a new one is drawn, so the AI keeps moving along
                    // the ball-to-hole line.
                    if (Vector3.Distance(player.transform.position, targetPos) < veryCloseThreshold)
                    {
                        SetDefenseTarget();
                        Debug.Log("New target");
                       
                    }
                    UpdateJoystickDirBasedOnTarget();
                }
                
  
                
                // If TickRate were 0.1, a defenseDelay of 6 would end the spell after 60 ticks.
                defenseDelay-=TimeData.TickRate;

               

                // The strategy check matters because HandleKickState may already have switched to
                // Wander this tick; in that case the wander runs first and then returns to Attack.
                if (defenseDelay <= 0f && strategy == Strategy.DefenseFootball)
                {
                    strategy = Strategy.Attack;
                }
                // Returning here skips the timer refills at the end of Tick.
                return;
            }

            else if (strategy == Strategy.Wander)
            {
                //Quick fix pour balancer le random pos de plus en plus proche
                if(Vector3.Distance(player.transform.position, targetPos) < veryCloseThreshold)
                {
                    // Reaching the random point early picks another one, so the AI keeps moving
                    // for the whole wanderDuration.
                    SetRandomPosAsNewTarget();
                }
                UpdateJoystickDirBasedOnTarget();

                wanderDuration-=TimeData.TickRate;
                if(wanderDuration <= 0f && strategy == Strategy.Wander){
                    
                    // wanderAfterKick is cleared when any wander ends, not only a wander that
                    // followed a kick.
                    wanderAfterKick = false;
                    strategy = Strategy.Attack;

                }
                return;
            }
            else
            {
                Debug.Log("Defense Cooldown Meter : " + defenseCooldownMeter);
                if(currentKickState == KickState.None)
                {
                    Debug.Log("Current kick state is none");
                    // Each time the cooldown runs out, defense starts with probability
                    // defenseProbability. On a miss, the cooldown starts again from
                    // defenseCooldownMax. The check only happens while no kick is under way, and
                    // once a ball has been targeted, since the guard spot lies on its line.
                    if(defenseCooldownMeter <= 0f && targetBall != null)
                    {
                        Debug.Log("Defense Cooldown Meter is less than 0");
                        var defenseRoll = Random.value;
                        Debug.Log("Random value 2 is : " + defenseRoll);
                        if (defenseRoll <= defenseProbability)
                        {
                            Debug.Log("Entered Defense State with the probability mecanic");
                            SetDefenseTarget();
                           
                          
                            strategy = Strategy.DefenseFootball;
                            defenseDelay = Random.Range(defenseLowerBound, defenseUpperBound);

                        }
                        else
                        {
                            Debug.Log("Did not enter Defense State with the probability mecanic because probability was too low");
                            defenseCooldownMeter = defenseCooldownMax;
                        }
                    }
                }

                // The wander chance runs after the defense chance without checking the strategy,
                // so when both succeed on one tick, Wander's strategy replaces DefenseFootball. A
                // successful chance leaves its meter at or below zero until the refill at the end
                // of this tick.
                if(currentKickState == KickState.None && wanderCooldownMeter <= 0f)
                {
                    if(Random.value <= wanderProbability)
                    {
                        Wander();
                    }
                    else
                    {
                        wanderCooldownMeter = wanderCooldownMax;
                    }
                }
                
                
                


                //Debug godness
                Debug.DrawLine(player.transform.position, targetPos, Color.red);

                List<BallItem> balls = aiController.GetBallOnStage();

                // The ball counts as visible only while its y position is above 0; a missing ball
                // or one at or below 0 clears the flag.
                if (balls.Count > 0 && balls[0].transform.position.y > 0) {
                    if (!visibleBall)
                    {
                        visibleBall = true;
                        tBallReload = Random.Range(0.25f, 0.65f);
                    }
                }
                else
                {
                    visibleBall = false;
                }
                TargetType targetType;
                // SetNewTarget also updates targetPos and targetBall. Until the reload delay runs
                // out, the AI roams as if no ball were present.
                if (visibleBall && tBallReload <= 0)
                {
                    targetType = SetNewTarget();
                    hasSetRandomPos = false;
                }
                else
                {
                    targetType = TargetType.None;
                }

                HandleTargetType(targetType);

                RollingHandler(targetType);

                // With no target while rolling, the roll may also end when the ball and the AI
                // move in opposite directions along one axis.
                if (targetType == TargetType.None && player.CurrentState() == PlayerState.ROLL)
                {
                    prematureEndRoll(targetBall);
                }

                // An ongoing kick always advances. A new kick starts within closeForKickThreshold
                // of targetPos, but only on the primary spot and only with the kick cooldown
                // expired.
                if (currentKickState != KickState.None || (Vector3.Distance(player.transform.position, targetPos) < closeForKickThreshold && !isTargetingSecondaryTarget && timeSinceKickForKick <= 0f))
                {
                    if (currentKickState == KickState.None)
                    {
                        currentKickState = KickState.PreparingToKick;   
                    }


                    HandleKickState();
                }
                else if (Vector3.Distance(player.transform.position, targetPos) < veryCloseThreshold)
                {
                    // This trigger ignores the secondary flag and the kick cooldown, so reaching
                    // the side spot can still start a kick.
                    if (currentKickState == KickState.None)
                    {
                        currentKickState = KickState.PreparingToKick;
                    }
                    HandleKickState();
                }
            }
            

            // Refills apply only to timers that reached zero, which gives each timer a period of
            // about its refresh rate while attacking.
            if(tStandUp <= 0f)
            {
                tStandUp = refreshRateStandUp;
            }
            
            if(tRoll <= 0f)
            {
                tRoll = refreshRateRoll;
            }

            if (defenseCooldownMeter <= 0f)
            {
                defenseCooldownMeter = defenseCooldownMax;
            }
            if(wanderCooldownMeter <= 0f)
            {
                wanderCooldownMeter = wanderCooldownMax;
            }

            if (timeSinceKickForKick <= 0)
            {
                refreshRateKick = refreshRateRoll;
                timeSinceKickForKick = refreshRateKick;
            }
          
        }

        /// <summary>
        /// Ends a roll when the ball and the AI move in opposite directions along x while the ball
        /// is within 1.5 units in z, or the same with the axes swapped. For example, ball velocity
        /// x of 2, AI velocity x of -3, ball z of 4.0 and AI z of 3.0 give a press. A zero velocity
        /// component never counts as opposite.
        /// </summary>
        void prematureEndRoll(BallItem targetBall)
        {
            
            float tBVelX = targetBall.BallController.GetTheoriticalVelocity().x;
            float tBVelZ = targetBall.BallController.GetTheoriticalVelocity().z;
            float tBPosX = targetBall.transform.position.x;
            float tBPosZ = targetBall.transform.position.z;

            float aiVelX = player.playerController.GetTheoriticalVelocity().x;
            float aiVelZ = player.playerController.GetTheoriticalVelocity().z;
            float aiPosX = player.transform.position.x;
            float aiPosZ = player.transform.position.z;

            float xCondOffset = 1.5f;
            float zCondOffset = 1.5f;

            bool didPassByX = (tBVelX>0 && aiVelX<0) || (tBVelX<0 && aiVelX>0);
            bool didPassByZ = (tBVelZ>0 && aiVelZ<0) || (tBVelZ<0 && aiVelZ>0);

            if(didPassByX && tBPosZ < aiPosZ + zCondOffset && tBPosZ > aiPosZ - zCondOffset)
            {
                
                aiController.QuickPressRoll();
                return;
            }
            if(didPassByZ && tBPosX < aiPosX + xCondOffset && tBPosX > aiPosX - xCondOffset)
            {
                
                aiController.QuickPressRoll();
                return;
            }
        }

        /// <summary>
        /// The same QuickPressRoll call starts a roll when the player is not in ROLL and ends one
        /// when it is. Each press is gated by tRoll or tStandUp, so presses are spaced by the
        /// refresh rates.
        /// </summary>
        void RollingHandler(TargetType targetType)
        {
            // No target: leave any roll as soon as the stand-up timer allows, and do nothing more.
            if(targetType == TargetType.None && player.CurrentState() == PlayerState.ROLL && tStandUp <= 0f)
            {
                aiController.QuickPressRoll();
                isRolling = false;
                return;
            }
            if(targetType == TargetType.None)
            {
                return;
            }

            // Starting a roll also needs the post-kick roll block to have expired. Between the two
            // distances the current state is kept: with distanceToRoll 4 and distanceToStandUp 3,
            // a target 3.5 away triggers no press.
            if (player.CurrentState()!=PlayerState.ROLL && Vector3.Distance(player.transform.position, targetPos) >= distanceToRoll) 
            {
                if(tRoll <=0f && timeSinceLastKickForRoll <= 0)
                {
                    aiController.QuickPressRoll();
                    isRolling = true;
                }
            }
            else if (player.CurrentState()==PlayerState.ROLL &&  Vector3.Distance(player.transform.position, targetPos) < distanceToStandUp
                    && tStandUp <= 0f)
            {
                aiController.QuickPressRoll();
            }
        }
        /// <summary>
        /// Ball target: head for the spot SetNewTarget chose. No target: roam toward a random
        /// point, drawing a new one on the first no-target tick and whenever the AI is within 4
        /// units of the current one.
        /// </summary>
        void HandleTargetType(TargetType targetType)
        {
            if(targetType == TargetType.Ball)
            {
                UpdateJoystickDirBasedOnTarget();
            }
            else if(targetType == TargetType.None)
            {
                if (!hasSetRandomPos) {
                    SetRandomPosAsNewTarget();
                    hasSetRandomPos = true;
                }
                if (Vector3.Distance(targetPos, player.transform.position) < 4.0f)
                {
                    SetRandomPosAsNewTarget();
                }
                UpdateJoystickDirBasedOnTarget();
            }
            

        }
        /// <summary>
        /// A ball removed during defense cancels the spell into a 0.5 to 1 second wander; other
        /// strategies are left alone. OnBallScored does the same.
        /// </summary>
        public override void OnBallRemoved()
        {
            if(strategy == Strategy.DefenseFootball)
            {
                defenseDelay = 0f;
                SetRandomPosAsNewTarget();
                strategy = Strategy.Wander;
                wanderDuration = Random.Range(0.5f, 1f);
            }
        }
        public override void OnBallScored()
        {
            if (strategy == Strategy.DefenseFootball)
            {
                defenseDelay = 0f;
                SetRandomPosAsNewTarget();
                strategy = Strategy.Wander;
                wanderDuration = Random.Range(0.5f,1f);
            }
        }

        /// <summary>
        /// Advances the kick one step per call. PreparingToKick presses kick and moves to Aim, Aim
        /// steers toward the first of your active holes for aimTimeAfterKick seconds, and Release
        /// lets go and starts a short wander. Leaving None is up to the caller.
        /// </summary>
        void HandleKickState()
        {
            switch (currentKickState)
            {
                case KickState.PreparingToKick:
                    // This direction is not used; it is computed only when one of our holes is active.
                    if (aiController.GetYourActiveHoles().Count > 0) {
                        var dirNoNormalized = aiController.GetYourActiveHoles()[0].transform.position - player.transform.position;
                        var sqrDirNormalized = new Vector2(dirNoNormalized.x, dirNoNormalized.z).normalized;
                    }
                    aiController.PressKick();
                    previousKickState = currentKickState;
                    currentKickState = KickState.Aim;

                    // Blocks new rolls for 1 second after the kick press.
                    timeSinceLastKickForRoll = 1f;
                    timeLeftToAim = aimTimeAfterKick;
                    currentRandomness = Random.Range(-randomness, randomness);
                    break;
               
                case KickState.Aim:
                    // If the kick has no ball attached, the kick is released at once and the same
                    // post-kick wander begins.
                    if (player.playerKick.currentBallHit == null ) {
                        aiController.ReleaseKick();
                        SetRandomPosAsNewTarget();
                        wanderAfterKick = true;
                        strategy = Strategy.Wander;
                        wanderDuration = Random.Range(minBoundForRelease , maxBoundForRelease);
                        currentKickState = KickState.None;
                        timeSinceLastKickForRoll = 1f;
                        break;
                    }
                    // While the value is positive, adding TickRate offsets the decrement Tick
                    // applied earlier this tick, so the kick cooldown does not run down during
                    // aiming.
                    timeSinceKickForKick += TimeData.TickRate;
                    timeLeftToAim-=TimeData.TickRate;
                    // If aimTimeAfterKick were 1 and TickRate 0.1, the AI would steer for about 10
                    // calls, then move to Release, which runs on the next call.
                    if(timeLeftToAim > 0f)
                    {
                        //Aim the continuum in the right direction
                        List<Hole> holesList = aiController.GetYourActiveHoles();
                        if (holesList.Count>0) {
                            var dir = aiController.GetYourActiveHoles()[0].transform.position - player.transform.position;
                            var sqrDir = new Vector2(dir.x, dir.z).normalized;
                            if( randomness != 0f)
                            {
                                // Because the offset is drawn once per kick, the aim holds steady
                                // and deviates by the same angle throughout.
                                sqrDir = MathUtils.Rotate(sqrDir, currentRandomness);
                            }
                            aiController.GiveJoystickInput(sqrDir);
                        }
                    }
                    else
                    {
                        previousKickState = currentKickState;
                        currentKickState = KickState.Release;
                        timeSinceLastKickForRoll = 1f;
                    }
                    break;
                // Release does not set timeSinceLastKickForRoll again; the value set on entering
                // Release keeps counting down.
                case KickState.Release:
                    aiController.ReleaseKick();
                    SetRandomPosAsNewTarget();
                    wanderAfterKick = true;
                    strategy = Strategy.Wander;
                    wanderDuration = Random.Range(minBoundForRelease, maxBoundForRelease);
                    currentKickState = KickState.None;
                    
                    break; 
            }
        }
      

        /// <summary>
        /// Refreshes targetPos and targetBall through SetNewTarget and refills the stand-up and
        /// roll timers that have expired.
        /// </summary>
        void HandleShouldStandUp()
        {

            SetNewTarget();
            var distance =  Vector3.Distance(targetPos, player.transform.position);
            // if stand up
            
            if(tStandUp <= 0f){
                tStandUp = refreshRateStandUp;    
            }

            //refresh roll time
            if(tRoll <= 0f){
                tRoll = refreshRateRoll;    
            }
        }

        /// <summary>
        /// Returns whether the character lies within degree of the ball's right axis, which is
        /// flipped when multiplicator is positive; the caller passes the hole's x position, so its
        /// sign picks the side. For example, with axis (1,0,0) and degree 90, a character 3 units
        /// away along z gives a dot of 0 and 90 degrees, which is true, while one 2 units along -x
        /// gives 180 degrees, which is false.
        /// </summary>
        private bool IsWithinXDegrees(GameObject character, GameObject ball,float degree, float multiplicator){

            Vector3 bRight = ball.transform.right;
            if(multiplicator>0){
                bRight = -bRight;
            }
            Vector3 ballToCharacter = -ball.transform.position + character.transform.position;
            ballToCharacter.Normalize();
            float angle = Mathf.Acos(Vector3.Dot(bRight, ballToCharacter)) * Mathf.Rad2Deg;
            if(angle <= degree){
                return true;
            }
            
            return false;                  
        }

        /// <summary>
        /// Returns TargetType.Ball after choosing a spot from the first raised ball and the first
        /// of your active holes, or None when no ball is above y = 0. GetYourActiveHoles must
        /// return at least one hole, since index 0 is read without a count check.
        /// </summary>
        public TargetType  SetNewTarget()
        {
            List<BallItem> balls = aiController.GetBallOnStage();
            BallItem ball = null;
            if (balls.Count > 0 && balls[0].transform.position.y > 0) { 
                ball = balls[0];
            }
            else
            {
                return TargetType.None;
            }


            if (ball!=null){
                targetBall = ball;
                Hole hole = aiController.GetYourActiveHoles()[0]; 
                Vector3 direction = (hole.transform.position - ball.transform.position).normalized;
                // Lies flat in the XZ plane as (dz, dy, -dx), at right angles to direction. For
                // direction (1,0,0) this gives (0,0,-1).
                Vector3 perpendicular = new Vector3(direction.z, direction.y, -direction.x);
                float dist = 2.3f;
                float distPerpen = 1.4f;
                float secondaryMultiplicator = 2f;
                // Primary spot: 2.3 units behind the ball, on the side away from the hole. With
                // the ball at the origin and the hole at (10,0,0), direction is (1,0,0) and the
                // spot is (-2.3,0,0).
                targetPos = ball.transform.position - direction * dist;
                // When the AI is not on the checked side of the ball, it heads for a wider spot
                // off to one side instead of straight behind.
                if (!IsWithinXDegrees(this.gameObject, ball.gameObject,90,hole.transform.position.x))
                {
                    Debug.LogError("red");
                    isTargetingSecondaryTarget = true;
                    
                    // Both offsets are doubled; with the same example this gives (-4.6,0,2.8).
                    targetPos = ball.transform.position - (perpendicular*distPerpen * secondaryMultiplicator + direction * dist * secondaryMultiplicator);
                    // If that spot lies outside the stage bounds, the offset goes to the other side
                    // (the perpendicular flipped in x and z) and is scaled by 1.5 instead. In the
                    // example this gives (-3.45,0,-2.1).
                    if(!SingletonMB<LevelManagerServer>.Instance.stageBound.IsInside(targetPos))
                    {
                        targetPos = ball.transform.position - (new Vector3(-perpendicular.x, perpendicular.y, -perpendicular.z) *distPerpen * 1.5f + direction * dist * 1.5f);
                    }
                    
                }
                else
                {
                    isTargetingSecondaryTarget = false;
                }


                // The height is fixed at 0.5 for every target, whatever the ball's height.
                targetPos.y = 0.5f;
                Debug.DrawLine(player.transform.position, targetPos, Color.red);
                return TargetType.Ball;
            }
            SetRandomPosAsNewTarget();
            return TargetType.None;
        }
        
        /// <summary>
        /// Points the joystick along the flat XZ direction to targetPos; Unity's normalized returns
        /// a zero vector when the player is already at the target, so a zero input is sent.
        /// </summary>
        public void UpdateJoystickDirBasedOnTarget()
        {
            var dir = targetPos - player.transform.position;
            var sqrDirNormalized = new Vector2(dir.x, dir.z).normalized;
            
            aiController.GiveJoystickInput(sqrDirNormalized);
        }

        

        /// <summary>
        /// Works like UpdateJoystickDirBasedOnTarget but aims at the first of your active holes;
        /// with no active hole, no input is sent.
        /// </summary>
        public void UpdateJoystickDirBasedOnHole()
        {

            List<Hole> holes = aiController.GetYourActiveHoles();
            if (holes.Count>0){
                var dir = holes[0].transform.position - player.transform.position;
                var sqrDirNormalized = new Vector2(dir.x, dir.z).normalized;
            
                aiController.GiveJoystickInput(sqrDirNormalized);
            }
                
            
        }
        
        /// <summary>
        /// ContextMenu lets this method be run from the component's menu in the Unity inspector.
        /// </summary>
        [ContextMenu("GetRandomPosOnStage")]
        public void SetRandomPosAsNewTarget(){
            targetPos = aiController.GetRandomStagePos();
        }

        /// <summary>
        /// Returns the closest other grounded player. Returns null when there is none.
        /// </summary>
        public PlayerItem GetClosestPlayer()
        {
            List<PlayerItem> players = LevelManagerServer.Instance.PlayersItem;
            PlayerItem playerItem = null;
            // The starting 1000 is replaced by the first candidate's distance, so a candidate
            // farther than 1000 is still returned. On ties, the earlier player in the list is
            // kept.
            float dist = 1000f; 
            for (int i = 0; i < players.Count; i++) {
                if(player!= players[i] && players[i].ItemController.Grounded)
                {
                    if(playerItem == null)
                    {
                        playerItem = players[i];
                        dist = Vector3.Distance(players[i].transform.position, player.transform.position);
                    }
                    else if(playerItem != null && Vector3.Distance(players[i].transform.position, player.transform.position) < dist)
                    {
                        dist = Vector3.Distance(players[i].transform.position, player.transform.position);
                        playerItem = players[i];
                    }
                }
                   
            }
            return playerItem;
        }
        
        /// <summary>
        /// Picks uniformly among the other grounded players and returns null when there is none.
        /// </summary>
        public PlayerItem GetRandomPlayer()
        {
            List<PlayerItem> players = LevelManagerServer.Instance.PlayersItem;
            List<PlayerItem> playersPossible = new List<PlayerItem>();

            for (int i = 0; i < players.Count; i++) {
                if(player!= players[i] && players[i].ItemController.Grounded)
                {
                    playersPossible.Add(players[i]);
                }
                
            }

            if (playersPossible.Count == 0)
                return null;

            // Random.Range with int arguments excludes the upper bound, so the index stays in
            // range.
            return playersPossible[Random.Range(0, playersPossible.Count)];
        }
        
        /// <summary>
        /// On landing in GROUND after a hit, after a roll or after an impact, the AI retargets the
        /// ball and steers toward it at once rather than waiting for the next attacking tick.
        /// </summary>
        protected override void OnStateChange()
        {
            PlayerState curState = player.CurrentState();
            PlayerState lastState = player.PreviousState();


            if(curState == PlayerState.GROUND) //Descript we juste arrived to the ground state for some reason that we dont really know yet
            {

                


                if(lastState == PlayerState.HIT || lastState == PlayerState.ROLL || shouldStandUp)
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
            Reset();
            // Subscribes to DralaLioEvent only in COEXIST mode, while OnDisable unsubscribes in
            // every mode.
            if (SingletonMB<GameType>.Instance.gameModeData.multiplayerGameMode == MultiplayerGameMode.COEXIST)
            {
                this.MMEventStartListening<DralaLioEvent>();
            }
        }

        /// <summary>
        /// A SERVER_SORT event sends the AI on a 1-second wander to a random point, whatever its
        /// current strategy.
        /// </summary>
        public void OnMMEvent(DralaLioEvent dralaLioEvent)
        {
            if (dralaLioEvent.EventType == DralaLioEventTypes.SERVER_SORT)
            {
                QuickWander();
            }
        }

        private void OnDisable()
        {
            this.MMEventStopListening<DralaLioEvent>();
        }
    }
}
