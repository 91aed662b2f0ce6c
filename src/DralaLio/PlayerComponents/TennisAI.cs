/*
 * Drives a computer-controlled player on a stage split at x = 0. Each tick it chooses where to
 * move, when to roll or get up, and when to press, aim and release a kick. Initialize picks the x
 * side the bot covers from the first hole in GetTheirHoles and shrinks the stage bounds into
 * minX..maxZ. When the teammate is a bot, it also gives the bot a quadrant in tennisPairID so two
 * bots split their half by z. Tick runs TickBotAlone or TickBotDuo, which count down shared
 * timers, switch between the DefenseTennis, Attack and Wander strategies, set targetPos and
 * targetBall, and then call HandleTargetType, RollingHandler and HandleKickState. A kick goes
 * PreparingToKick, Aim, Release, followed by a short wander.
 */
using DralaLio.BallComponent;
using UnityEngine;
using System.Collections.Generic;

namespace DralaLio.PlayerComponents
{
    /// <summary>
    /// Both tick paths and every helper read and write the same targetPos, strategy, kick state and
    /// timers, so a change to one helper's writes affects whichever path runs next. Many public
    /// tuning fields are overwritten by InitializeDifficulty.
    /// </summary>
    public class TennisAI : AIBrain
    {
        
        public bool shouldRoll;
        /// <summary>
        /// Set by OnImpact and consumed by OnStateChange, which re-targets once the player is
        /// walking again and then clears it.
        /// </summary>
        public bool shouldStandUp ;
        /// <summary>
        /// Point the bot steers to; defense, wander, rush and idle-ball logic all overwrite it, and
        /// UpdateJoystickDirBasedOnTarget and the kick checks read it.
        /// </summary>
        public Vector3 targetPos;
        /// <summary>
        /// Ball chosen by the last targeting call that returned Ball; nothing here clears it, so it
        /// can still name a ball that no longer threatens.
        /// </summary>
        public BallItem targetBall;
        /// <summary>
        /// Lets the roaming branch of HandleTargetType pick a random position the first time it
        /// runs before it falls back to its distance check.
        /// </summary>
        private bool hasSetRandomPos;



        /// <summary>
        /// DefenseTennis holds a spot near the back line until a ball threatens; Attack chases or
        /// kicks; Wander roams a random point for wanderDuration seconds, then returns to Attack.
        /// </summary>
        enum Strategy
        {
            Attack, // Default
            DefenseTennis, // When Opponents have the ball
            Wander
        }

        /// <summary>
        /// Tracks the previous visibility result so the reload timer is set only on the tick a ball
        /// first becomes visible.
        /// </summary>
        private bool visibleBall;

        /// <summary>
        /// A ball slower than this counts as idle; with 12, a ball at speed 11.9 on the bot's half
        /// is idle and becomes a target.
        /// </summary>
        public float magnitudeBound = 12;
        /// <summary>
        /// Seconds spent steering the aim between pressing and releasing a kick.
        /// </summary>
        private float aimTimeAfterKick = 1;
        public float minReactBoundSoloLeft;

        private Strategy strategy;
        public int tennisPairID;
        public float distanceToRoll = 4f;
        public float distanceToStandUp = 3f;
        /// <summary>
        /// Reaction lines in x: on the left side a ball counts as incoming once x &lt; 3.01 while
        /// moving toward -x, so the bot reacts about three units before the ball crosses the
        /// midline.
        /// </summary>
        public float leftReactionBoundSolo = 3.0100074f;
        public float rightReactionBoundSolo = -2.9457924f;


        public float leftReactionBoundDuo = 3.0100074f;
        public float rightReactionBoundDuo = -2.9457924f;
       
        /// <summary>
        /// Range of the short wander that follows a kick release, so the bot steps away for 0.1 to
        /// 0.2 s by default.
        /// </summary>
        private float minBoundForRelease = 0.1f;
        private float maxBoundForRelease = 0.2f;
        private bool hasTeamMate;
        /// <summary>
        /// Kick states move None → PreparingToKick → Aim → Release → None inside HandleKickState;
        /// the tick paths only start the chain.
        /// </summary>
        private KickState previousKickState;

        private KickState currentKickState;

        /// <summary>
        /// Counts down from aimTimeAfterKick during Aim; when it reaches zero the state moves to
        /// Release.
        /// </summary>
        private float timeLeftToAim;

        /// <summary>
        /// True when the teammate is not a bot, which selects the solo logic; otherwise the duo
        /// logic and quadrant split apply.
        /// </summary>
        private bool botAlone = true;
       

        /// <summary>
        /// Countdown that gates starting a new kick; the tick paths decrement it and refill it with
        /// refreshRateKick once it runs out.
        /// </summary>
        private float timeSinceKickForKick;

        [Tooltip("degrees of randomness when aiming")]
        public float randomness;
       
        /// <summary>
        /// Angle offset picked once per kick in PreparingToKick and applied to every aim direction
        /// until release.
        /// </summary>
        private float currentRandomness;

        [Tooltip("refresh rate of the roll input in seconds")]
        public float refreshRateRoll;

        [Tooltip("refresh rate of the standUp input in seconds")]
        public float refreshRateStandUp;

        /// <summary>
        /// Countdowns gating roll start and stand-up presses, refilled with refreshRateRoll and
        /// refreshRateStandUp at the end of a full tick.
        /// </summary>
        private float tRoll;
        private float tStandUp;

        [Tooltip("Max delay before starting ai behaviour")]
        public float MaxStartDelay;
        /// <summary>
        /// Seconds the bot stays idle before acting; re-rolled in Initialize and
        /// OnActivateMovement.
        /// </summary>
        private float randomStartDelay;


        [Tooltip("Chance to chose the best target  1 = always chose best target")]
        public float choseBestTargetChance;

        /// <summary>
        /// Range of a normal wander's duration in seconds, drawn in Wander.
        /// </summary>
        public float wanderLowerBound = 2;
        public float wanderUpperBound = 3;
        /// <summary>
        /// Post-kick lockout: kick states set it to 1 s and RollingHandler will not start a roll
        /// until it has counted down.
        /// </summary>
        private float timeSinceLastKickForRoll;

       
        private bool isRolling;

        [SerializeField]
        public float wanderCooldownMax = 4f;
        [SerializeField]
        public float wanderProbability = 0.3f;
        /// <summary>
        /// Set when a kick release starts the short wander and cleared when any wander ends.
        /// </summary>
        public bool wanderAfterKick;
        /// <summary>
        /// Stage bounds shrunk by 1.2 on every side; with stage x from -11.2 to 11.2 this gives
        /// minX = -10 and maxX = 10.
        /// </summary>
        public float minX;
        public float maxX;
        public float minZ;
        public float maxZ;

        /// <summary>
        /// Beyond this distance from the ball, RushTowardsBall leads the ball along its velocity;
        /// within it, the bot heads straight at the ball.
        /// </summary>
        public float accuratePreShotDistance;
        private bool behind = false;

        public float refreshRateKick;
        /// <summary>
        /// Kicking starts only when the bot is this close to targetPos and some ball is this close
        /// to targetPos.
        /// </summary>
        public float closeForKickThreshold = 2.82f;

        /// <summary>
        /// Radius used to re-pick a wander point and as a second, timer-free entry into the kick
        /// logic.
        /// </summary>
        public float veryCloseThreshold;




     
        /// <summary>
        /// Refill values for tSetTarget and tUpdateJoyStick, in seconds.
        /// </summary>
        public float refreshRateSetTarget = 0.5f;
        public float refreshRateUpdateJoystick = 0.5f;

        
        
        private float wanderDelayForRelease;
        private float tBallReload;

        private PlayerItem teamMate;



    

        /// <summary>
        /// X of the first hole from GetTheirHoles; only its sign is used, to set left.
        /// </summary>
        private float myGoalXCoordinate;

        /// <summary>
        /// True when the bot covers the negative-x half: its back line is minX and incoming balls
        /// move toward -x.
        /// </summary>
        private bool left;
        /// <summary>
        /// Set when the bot gets close to its defense point; it makes the next defense call pick a
        /// fresh point and is then cleared.
        /// </summary>
        private bool hasReachedDefenseTarget;
        private bool wandering;
        private float wanderDuration;
        private Vector3 wanderTarget;
        private float wanderCooldownMeter;

        /// <summary>
        /// Throttles re-targeting and steering; many branches act only when it is zero or below.
        /// </summary>
        public float tSetTarget;
        public float tUpdateJoyStick;

        /// <summary>
        /// Marks that the bot has arrived within 0.5 of a ball target and already given its one
        /// push toward the ball.
        /// </summary>
        public bool hasReachBallTarget;





















        /// <summary>
        /// Caches teammate info and bounds, picks the covered side and starting spot, and sets a
        /// random start delay. It reads player and aiController from the base class, so
        /// base.Initialize must run first.
        /// </summary>
        public override void Initialize(AIController aiController, AIDifficultyData aIDifficultyData)
        {
            base.Initialize(aiController, aIDifficultyData);
            teamMate = aiController.GetTeamMate();
            // Paired with a human or with no teammate, the bot plays solo; only a bot teammate
            // turns on quadrant sharing.
            botAlone = !aiController.IsTeamMateBot();
            hasTeamMate = teamMate != null;

            // The quadrant comes from the spawn position, so it must be read before the bot moves.
            if (!botAlone) {
                SetTennisPairID(player);
            }




          
               
            shouldRoll = true;
            
            tRoll = 0;
            tStandUp = 0;
            wanderCooldownMeter = wanderCooldownMax;
            
    
            // Shrinking by 1.2 keeps generated targets off the edges; later validity checks and
            // random points use these reduced values.
            var stageBound = aiController.GetBounds();


            minX = stageBound.min.x   + 1.2f;
            maxX = stageBound.max.x - 1.2f;
            minZ = stageBound.min.z  + 1.2f;
            maxZ = stageBound.max.z-  1.2f;




            // With stage x bounds of ±11.2, a first hole at x = -12 makes left true, and the bot
            // defends the side ending at minX = -10.
            myGoalXCoordinate = aiController.GetTheirHoles()[0].transform.position.x;
            left = myGoalXCoordinate < 0;
           


            // The bot starts defending and leaves that mode only when ShouldStayInDefense or its
            // duo form reports a threatening or idle ball.
            strategy = Strategy.DefenseTennis;

            if (botAlone)
            {
          
              
                if (left)
                {
                    // Two thirds of the way toward the back line on the centre line; with minX =
                    // -10 this is (-6.67, 0.5, 0).
                    targetPos = new Vector3(minX * 2 / 3, 0.5f, 0);
                } else
                {
                    targetPos = new Vector3(maxX * 2 / 3, 0.5f, 0);
                }
            } else
            {

                // Duo bots start in the middle of their own quadrant rather than on the centre
                // line.
                SetInitialTargetPosDuo();

            }



              

            // Random.Range with floats can return MaxStartDelay itself, so the wait is anywhere
            // from 0 to the full delay.
            randomStartDelay = Random.Range(0, MaxStartDelay);
        }
        /// <summary>
        /// Copies tuning values from the difficulty asset over the inspector defaults. The aim
        /// timing fields (aimTimeAfterKick), refreshRateSetTarget and refreshRateUpdateJoystick are
        /// not part of it.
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
            minBoundForRelease = aIDifficultyData.minBoundForRelease;
            maxBoundForRelease = aIDifficultyData.maxBoundForRelease;
            veryCloseThreshold = aIDifficultyData.veryCloseThreshold;

            leftReactionBoundSolo = aIDifficultyData.leftReactionBoundSolo;
            rightReactionBoundSolo = aIDifficultyData.rightReactionBoundSolo;
            leftReactionBoundDuo = aIDifficultyData.leftReactionBoundDuo;
            rightReactionBoundDuo = aIDifficultyData.rightReactionBoundDuo;
            accuratePreShotDistance = aIDifficultyData.accuratePreShotDistance;

            magnitudeBound = aIDifficultyData.magnitudeBound;
        }
        /// <summary>
        /// Pair 0 is x&lt;0, z&gt;0 and then goes round clockwise seen from above; with minX = -10
        /// and maxZ = 6, pair 0 starts at (-6.67, 0.5, 4). An id outside 0–3 leaves targetPos as it
        /// was.
        /// </summary>
        private void SetInitialTargetPosDuo()
        {

            if (tennisPairID == 0)
            {
                targetPos = new Vector3(minX * 2 / 3, 0.5f, maxZ * 2 /3);
            } else if (tennisPairID == 1)
            {
                targetPos = new Vector3(maxX * 2 / 3, 0.5f, maxZ * 2 /3);
            } else if (tennisPairID == 2)
            {
                targetPos = new Vector3(maxX * 2 / 3, 0.5f, minZ * 2 / 3);

            } else if (tennisPairID == 3)
            {
                targetPos = new Vector3(minX * 2 / 3, 0.5f, minZ * 2 / 3);
            }
        }

        /// <summary>
        /// A position with x or z exactly 0 matches no quadrant and leaves tennisPairID unchanged.
        /// </summary>
        private void SetTennisPairID(PlayerItem player)
        {
            Vector3 playerPos = player.transform.position;

            if (playerPos.x < 0 && playerPos.z > 0)
            {
                tennisPairID = 0;
            } else if (playerPos.x > 0 && playerPos.z > 0)
            {
                tennisPairID = 1;
            }
            else if (playerPos.x > 0 && playerPos.z < 0)
            {
                tennisPairID = 2;
            }
            else if (playerPos.x < 0 && playerPos.z < 0)
            {
                tennisPairID = 3;
            }
        }

        public override void Reset()
        {

           
            shouldRoll = true;
          
        }

        /// <summary>
        /// Only flags the stand-up here; the re-target happens in OnStateChange when the player
        /// next enters Walking.
        /// </summary>
        protected override void OnImpact()
        {
           
            shouldStandUp = true;
           
           
        }

        protected override void OnRespawn()
        {
            shouldRoll = true;
        }

        /// <summary>
        /// Re-rolling the delay makes the bot pause again before acting each time movement is
        /// re-enabled.
        /// </summary>
        protected override void OnActivateMovement()
        {
            shouldRoll = true;
            randomStartDelay = Random.Range(0, MaxStartDelay);
        }



        /// <summary>
        /// Inclusive comparison, so a distance exactly equal to the threshold counts as near.
        /// </summary>
        bool IsNearTarget(Vector3 currentPos, Vector3 targetPos,  float threshold)
        {
            return Vector3.Distance(currentPos, targetPos) <= threshold;
        }
        /// <summary>
        /// Starts a normal wander on the bot's half; the tick paths count wanderDuration down and
        /// switch back to Attack.
        /// </summary>
        private void Wander()
        {
            SetRandomPosAsNewTargetInValidPos();
            strategy =  Strategy.Wander;
            wanderDuration = Random.Range(wanderLowerBound,wanderUpperBound);

        }
        /// <summary>
        /// A target is valid only if it is on the bot's own half (strictly past x = 0) and strictly
        /// inside the shrunk bounds; a target on a bound line fails.
        /// </summary>
        bool targetIsValid()
        {

            if (left)
            {
                return targetPos.x < 0 && targetPos.x > minX && targetPos.z > minZ && targetPos.z  < maxZ;
            } else
            {
                return targetPos.x > 0 && targetPos.x < maxX && targetPos.z > minZ && targetPos.z < maxZ;
            }

            
        }
        /// <summary>
        /// Keeps the current defense point while it is unreached and valid; otherwise it builds a
        /// new one between the back line (or the bouncer edge) and an inner line at x = ±7.2. It
        /// then moves the new point into the bot's z half.
        /// </summary>
        private void SetDefenseTargetDuo()
        { 
            
            // Tighter arrival radius (0.37) than solo defense, so duo bots settle closer to their
            // spot before re-picking.
            if (IsNearTarget(player.transform.position, targetPos, .37f))
            {

                hasReachedDefenseTarget = true;
                    
            }

            // An unreached, valid point is kept, so the bot is not sent a new random point every
            // tick.
            if (!hasReachedDefenseTarget && targetIsValid())
            {
                return;
            }
            


            var bouncers = aiController.GetBouncers();
            bool hasBouncer = bouncers.Count > 0;

            Vector3 backLineAnchor = Vector3.zero;

            if (left)
            {
                backLineAnchor = new Vector3(minX , 0.5f, 0);
            } else
            {
                backLineAnchor = new Vector3(maxX , 0.5f, 0);
            }

            // A bouncer on the bot's side replaces the back line with the bouncer's inner edge, so
            // the defense point lies in front of it.
            if (hasBouncer)
            {
                Vector3 bouncerPos = GetMyBouncerPos(bouncers, left);

                if (bouncerPos != Vector3.zero)
                {
                    backLineAnchor = new Vector3(bouncerPos.x, 0.5f, 0);
                }
            }
            Vector3 innerAnchor = new Vector3(0, 0.5f, 0);

            if (left)
            {
                innerAnchor.x = -7.2f;
            }
            else
            {
                innerAnchor.x = 7.2f;
            }

            // Both lerp branches give the same point, rLerp of the way from the back anchor to the
            // inner anchor. Example: back -10, inner -7.2, r = 0.2 gives x = -9.44, or 9.44 on the
            // right.
            float rLerp = Random.Range(0.15f, 0.38f);
            if (left)
            {
                targetPos = Vector3.Lerp(backLineAnchor, innerAnchor, rLerp);
            } else
            {
                targetPos = Vector3.Lerp(innerAnchor, backLineAnchor, 1 - rLerp);
            }
 
            targetPos.y = 0.5f;


            // Base range ±1.68 plus ±3 for minZ = -6 gives |z| between 1.32 and 4.68, which keeps
            // the bot off the centre line.
            targetPos.z = Random.Range(minZ *0.28f, maxZ*0.28f ) + randomBit() * minZ / 2;

            // Pairs 0 and 1 own z > 0 and pairs 2 and 3 own z < 0, so the sign is forced into the
            // bot's quadrant.
            if (tennisPairID == 0 || tennisPairID == 1)
            {
                if (targetPos.z < 0)
                {
                    targetPos.z = -targetPos.z;
                }
            } else
            {
                if (targetPos.z > 0)
                {
                    targetPos.z = -targetPos.z;
                }
            }


            
         
            
            // When called from the targeting step, this is what returns the bot to DefenseTennis
            // after Attack or Wander.
            strategy = Strategy.DefenseTennis;
            hasReachedDefenseTarget = false;

              





        }
        /// <summary>
        /// Solo form of the defense point: same anchors with the inner line at x = ±8. A new point
        /// is drawn only when tSetTarget has run out, so a reached or invalid point may be kept
        /// until the timer expires.
        /// </summary>
        private void SetDefenseTarget()
        {

            
            
            // The arrival radius is 0.75 here, wider than in the duo version.
            if (IsNearTarget(player.transform.position, targetPos, .75f)) {

                
                hasReachedDefenseTarget = true;
            }
             
            if (!hasReachedDefenseTarget && targetIsValid())
            {  
                return;
            }

           



            var bouncers = aiController.GetBouncers();
            bool hasBouncer = bouncers.Count > 0;

            Vector3 backLineAnchor = Vector3.zero;

            if (left)
            {
                backLineAnchor = new Vector3(minX , 0.5f, 0);
            } else
            {
                backLineAnchor = new Vector3(maxX, 0.5f, 0);
            }

            // Only the bouncer's x is used; the anchor stays on z = 0 until z is randomised below.
            if (hasBouncer)
            {
                Vector3 bouncerPos = GetMyBouncerPos(bouncers, left);

                if (bouncerPos != Vector3.zero)
                {
                    backLineAnchor = new Vector3(bouncerPos.x, 0.5f, 0);
                }
            }
            Vector3 innerAnchor = new Vector3(0, 0.5f, 0);

            if (left)
            {
                innerAnchor.x = -8;
            } else
            {
                innerAnchor.x = 8;
            }

            // With back -10, inner -8 and r = 0.25 the new x is -9.5, a quarter of the way from
            // the back line inward.
            float rLerp =  Random.Range(0.2f, 0.3f);

            if (tSetTarget <= 0)
            {
                if (left)
                {
                    targetPos = Vector3.Lerp(backLineAnchor, innerAnchor, rLerp);
                }
                else
                {
                    targetPos = Vector3.Lerp(innerAnchor, backLineAnchor, 1 - rLerp);
                }

                targetPos.y = 0.5f;

                // For minZ = -6 and maxZ = 6 this yields z in [-4.5, -1.5] or [1.5, 4.5], never
                // the middle strip.
                targetPos.z = Random.Range(minZ/ 4, maxZ / 4) + randomBit() * minZ / 2;
            }


            // The flag is cleared even when no new point was drawn, so the next call tests arrival
            // again against the kept point.
            strategy = Strategy.DefenseTennis;
            hasReachedDefenseTarget = false;

          


        }

        /// <summary>
        /// Random.value lies in [0, 1], so each sign comes up about half the time, with 0.5 itself
        /// giving -1.
        /// </summary>
        private float randomBit()
        {
            if (Random.value > 0.5f)
            {
                return 1;
            }  else
            {
                return -1;
            }
        }

        /// <summary>
        /// Returns the first bouncer on the given side, moved by its radius toward the centre. If
        /// none matches it returns Vector3.zero, which callers treat as no bouncer.
        /// </summary>
        private Vector3 GetMyBouncerPos(List<Bouncer> bouncers, bool left)
        {
            for (int i = 0; i < bouncers.Count; i++)
            {
                if (left)
                {
                    if (bouncers[i].transform.position.x < 0)
                    {
                        // Example: a bouncer at x = -9 with radius 1 gives x = -8, its edge facing
                        // the midline.
                        return bouncers[i].transform.position + new Vector3(bouncers[i].GetRadius(), 0, 0);
                    }
                } else
                {
                    if (bouncers[i].transform.position.x > 0)
                    {
                        return bouncers[i].transform.position - new Vector3(bouncers[i].GetRadius(), 0, 0);
                    }
                }
            }

            return Vector3.zero;
        }

        /// <summary>
        /// Clamps only x to [minX, maxX]; z and y pass through unchanged.
        /// </summary>
        private Vector3 clip(Vector3 value)
        {
            if (value.x >  maxX)
            {
                return new Vector3(maxX, value.y, value.z);
            } else if (value.x < minX)
            {
                return new Vector3(minX, value.y, value.z);
            }

            return value;
        }

        /// <summary>
        /// Measures from targetPos, not from the bot, so a kick is armed only when a ball sits at
        /// the spot the bot was heading for.
        /// </summary>
        private bool isABallAroundTarget()
        {
            var balls = aiController.GetBallOnStage();
            if (balls.Count > 0)
            {
                foreach (var ball in balls)
                {
                    if ( Vector3.Distance(ball.transform.position, targetPos) < closeForKickThreshold)
                    { return true; }
                }
            }

            return false;
        }







        public override void Tick(bool small = false)
        {
            if (botAlone)
            {
                TickBotAlone(small);
            }
            else {
                TickBotDuo(small);
            }
        }



        public void TickBotDuo(bool small = false)
        {
           
            // Are we ready to play ? 
            if (randomStartDelay > 0)
            {
                randomStartDelay -= TimeData.TickRate;
                return;
            }

            // decrement timers
            if (timeSinceLastKickForRoll > 0)
            {
                // Each countdown below is decremented only while positive and refilled by the
                // reset block at the end of a full tick, so each works as a repeating gate.
                timeSinceLastKickForRoll -= TimeData.TickRate;
            }

            if (tSetTarget > 0)
            {
                tSetTarget -= TimeData.TickRate;
            }

            if (tUpdateJoyStick > 0)
            {
                tUpdateJoyStick -= TimeData.TickRate;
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

            // The wander cooldown pauses while wandering, so a new wander chance comes only after
            // wanderCooldownMax seconds outside a wander.
            if (wanderCooldownMeter > 0 && strategy != Strategy.Wander)
            {
                wanderCooldownMeter -= TimeData.TickRate;
            }

            if (timeSinceKickForKick > 0)
            {
                timeSinceKickForKick -= TimeData.TickRate;
            }






            // A small tick in the duo path only advances timers; no steering or input happens.
            if (small)
            {
                return;
            }


            // Help getting back on track when getting hit.
            if (player.BallSpeedState.GetSpeedState() == SpeedState.Frozen && player.CurrentState() == PlayerState.Rolling)
            {
                // A frozen rolling bot is told to get up, but only when the stand-up gate is open,
                // to avoid pressing roll every tick.
                if (tStandUp <= 0)
                {
                    aiController.QuickPressRoll();
                }

            }


            // Check if we need to change strategies
            if (strategy == Strategy.DefenseTennis)
            {
                // Stays in defense while no ball in this bot's quadrant is incoming or idle;
                // otherwise it falls through as Attack in the same tick.
                if (ShouldStayInDefenseDuo())
                {




                    SetDefenseTargetDuo();


                  
                      // Unlike the solo path, the duo defense steers every tick until arrival,
                      // without waiting for tSetTarget.
                      if (!hasReachedDefenseTarget)
                        {

                            UpdateJoystickDirBasedOnTarget();
                        }

                    return ;
                }
                else
                {

                    // Switching here lets the rest of the tick go straight into wander and
                    // targeting with the new strategy.
                    strategy = Strategy.Attack;
                }
            }

            // Wandering
            if (strategy == Strategy.Wander)
            {

            

        
                // Reaching the wander point early picks another, so the bot keeps moving for the
                // whole wanderDuration.
                if (Vector3.Distance(player.transform.position, targetPos) < veryCloseThreshold) 
                {
                    SetRandomPosAsNewTargetInValidPos();
                }


                UpdateJoystickDirBasedOnTarget();
               

                wanderDuration -= TimeData.TickRate;
                // This also ends the short wander that follows a kick, and clears wanderAfterKick.
                if (wanderDuration <= 0 && strategy == Strategy.Wander)
                {
                    wanderAfterKick = false;
                    strategy = Strategy.Attack;

                }

                return;
            }

            // Wander ?
            if (currentKickState == KickState.None && wanderCooldownMeter <= 0)
            {

            
                // With wanderProbability 0.3 and a 4 s cooldown, the bot gets a 30% chance to
                // wander about every 4 s outside kicks and wanders.
                if (Random.value <= wanderProbability )
                {
               
                    Wander();
                } else
                {
                    wanderCooldownMeter = wanderCooldownMax;
                }

            }
           

            // Set up correct target
      
            if (currentKickState == KickState.None)
            {



                // When a ball becomes visible, tBallReload gets a 0.2–0.4 s value. Nothing in this
                // class reads it after that.
                if (BallVisibilityCheck())
                {
                    // The reload timer is drawn only on the invisible-to-visible edge, not every
                    // tick a ball stays visible.
                    if (!visibleBall)
                    {
                        visibleBall = true;
                        tBallReload = Random.Range(0.2f, 0.4f);
                    }
                }
                else
                {
                    visibleBall = false;

                    // With no ball above y = 0 the bot goes back to its defense point, which also
                    // sets strategy to DefenseTennis.
                    SetDefenseTargetDuo();

                }



                TargetType targetType = TargetType.None;

                if (visibleBall)
                {

                    // Picking a ball target may also reset the defense point when nothing
                    // threatens, so this call can change strategy.
                    targetType = SetNewTargetTennisDuo();
                }
               
                HandleTargetType(targetType);
                
                // Rolling is decided after targeting so the distance checks use this tick's
                // targetPos.
                RollingHandler(targetType);
                // prematureEndRoll reads targetBall, which stays null until some ball has been
                // targeted.
                if (targetType == TargetType.None && targetBall != null && player.CurrentState() == PlayerState.Rolling)
                {
                    prematureEndRoll(targetBall);
                }
                

               



            }
            


            // && binds tighter than ||: the block runs when a kick is already under way, or when
            // the bot is near targetPos and the kick timer has run out.
            if (currentKickState != KickState.None || Vector3.Distance(player.transform.position, targetPos) < closeForKickThreshold && timeSinceKickForKick <= 0)
            {
                // A new kick starts only if the teammate is absent or not holding a ball; a kick
                // already under way always continues.
                if (currentKickState != KickState.None || teamMate == null || teamMate.playerKick.currentBallHit == null)
                {

                    // Check if should kick or not

                    if (currentKickState == KickState.None)
                    {
                        if (isABallAroundTarget())
                        {
                            currentKickState = KickState.PreparingToKick;
                        }
                    }


                    // Stop the movement if We reach Target

                    if (Vector3.Distance(targetPos, transform.position) <= 2)
                    {
                        // Within 2 units the bot stops so it does not run past the ball while
                        // preparing the kick.
                        aiController.GiveJoystickInput(Vector2.zero);
                    }
                    else
                    {
                        UpdateJoystickDirBasedOnTarget();
                    }

                    // Runs every tick while a kick is under way, which advances the
                    // PreparingToKick → Aim → Release chain one step or one aim tick at a time.
                    HandleKickState();

                }
            }
            else if (Vector3.Distance(player.transform.position, targetPos) < veryCloseThreshold)
            {
                // Reached when not kicking and either too far for the first check or the kick
                // timer is still running. If veryCloseThreshold is below closeForKickThreshold,
                // this lets a very close bot start a kick before the timer runs out.
                if (currentKickState != KickState.None || teamMate == null || teamMate.playerKick.currentBallHit == null)
                {

                    // Check if should kick or not

                    if (currentKickState == KickState.None)
                    {
                        if (isABallAroundTarget())
                        {
                            currentKickState = KickState.PreparingToKick;
                        }
                    }


                    // Stop the movement if We reach Target

                    if (Vector3.Distance(targetPos, transform.position) <= 2)
                    {
                        aiController.GiveJoystickInput(Vector2.zero);
                    }
                    else
                    {
                        UpdateJoystickDirBasedOnTarget();
                    }

                    HandleKickState();

                }



            }







            // reset timer



            if (tStandUp <= 0){
                // Only gates that reached zero this tick are refilled; the others keep counting.
                tStandUp = refreshRateStandUp;
            }

            if (tRoll <= 0){
                tRoll = refreshRateRoll;
            }



            if (wanderCooldownMeter <= 0)
            {
                wanderCooldownMeter = wanderCooldownMax;
            }


            if (tSetTarget <= 0)
            {
                tSetTarget = refreshRateSetTarget;
            }

            if (tUpdateJoyStick <= 0)
            {
                tUpdateJoyStick = refreshRateUpdateJoystick;
            }

            if (timeSinceKickForKick <= 0)
            {
                // In duo play the kick interval is tied to the roll refresh rate, replacing the
                // difficulty value each time it is refilled.
                refreshRateKick = refreshRateRoll;
                timeSinceKickForKick = refreshRateKick;
            }
        }







        public void TickBotAlone(bool small = false)
        {
            // Draws the current target line in the editor scene view only.
            Debug.DrawLine(player.transform.position, targetPos, Color.green);

            // Are we ready to play ? 
            if (randomStartDelay > 0)
            {
                randomStartDelay -= TimeData.TickRate;
                return;
            }

            // decrement timers
            if (timeSinceLastKickForRoll > 0)
            {
                timeSinceLastKickForRoll -= TimeData.TickRate;
            }

            if (tSetTarget > 0)
            {
                tSetTarget -= TimeData.TickRate;
            }

            if (tUpdateJoyStick > 0)
            {
                tUpdateJoyStick -= TimeData.TickRate;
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

            if (wanderCooldownMeter > 0 && strategy != Strategy.Wander)
            {
                wanderCooldownMeter -= TimeData.TickRate;
            }

            if (timeSinceKickForKick > 0)
            {
                timeSinceKickForKick -= TimeData.TickRate;
            }






            if (small)
            {
               
                // A small solo tick still gets up from a roll near the target, without the
                // stand-up timer, so the bot does not overshoot between full ticks.
                if (player.CurrentState() == PlayerState.Rolling && Vector3.Distance(player.transform.position,targetPos) < distanceToStandUp)
                {
                    aiController.QuickPressRoll();
                }

                return;
            }
            // Help getting back on track when getting hit.
            if (player.BallSpeedState.GetSpeedState() == SpeedState.Frozen && player.CurrentState() == PlayerState.Rolling)
            {
                if (tStandUp <= 0)
                {
                    aiController.QuickPressRoll();
                }

            }


            // Check if we need to change strategies
            if (strategy == Strategy.DefenseTennis)
            {
                if (ShouldStayInDefense())
                {



                    SetDefenseTarget();


                    // The solo defense only steers when tSetTarget has run out, so the joystick
                    // direction is refreshed at refreshRateSetTarget instead of every tick.
                    if (!hasReachedDefenseTarget && tSetTarget <= 0)
                    {

                        UpdateJoystickDirBasedOnTarget();
                    }

                    return;
                }
                else
                {

                    // Falls through so the same tick can pick a wander or a ball target.
                    strategy = Strategy.Attack;
                }
            }

            // Wandering
            if (strategy == Strategy.Wander)
            {

                if (Vector3.Distance(player.transform.position, targetPos) < veryCloseThreshold)
                {
                    SetRandomPosAsNewTargetInValidPos();
                }





                // Steering during a solo wander is refreshed only when tSetTarget has run out.
                if (tSetTarget <= 0)
                {
                    UpdateJoystickDirBasedOnTarget();
                }

                wanderDuration -= TimeData.TickRate;
                if (wanderDuration <= 0 && strategy == Strategy.Wander)
                {
                    wanderAfterKick = false;
                    strategy = Strategy.Attack;

                }

                return;
            }

            // Wander ?
            if (currentKickState == KickState.None && wanderCooldownMeter <= 0)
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


            // Set up correct target

            if (currentKickState == KickState.None)
            {



                if (BallVisibilityCheck())
                {
                    if (!visibleBall)
                    {
                        visibleBall = true;
                        tBallReload = Random.Range(0.2f, 0.4f);
                    }
                }
                else
                {
                    visibleBall = false;

                    // Solo re-targeting to defense is throttled by tSetTarget, while the duo path
                    // calls it every tick.
                    if (tSetTarget <= 0)
                    {
                        SetDefenseTarget();
                    }

                }



                TargetType targetType = TargetType.None;

                if (visibleBall)
                {

                    targetType = SetNewTargetTennis();

                }

               HandleTargetType(targetType);
               
                RollingHandler(targetType);
                if (targetType == TargetType.None && targetBall != null && player.CurrentState() == PlayerState.Rolling)
                {
                    prematureEndRoll(targetBall);
                }
                

               


              
            }
            


            if (currentKickState != KickState.None || Vector3.Distance(player.transform.position, targetPos) < closeForKickThreshold && timeSinceKickForKick <= 0)
            {
                if (currentKickState != KickState.None || teamMate == null || teamMate.playerKick.currentBallHit == null)
                {

                    // Check if should kick or not

                    if (currentKickState == KickState.None)
                    {
                        if (isABallAroundTarget())
                        {
                            currentKickState = KickState.PreparingToKick;
                        }
                    }


                    // The solo path steers only while a ball is near targetPos and otherwise keeps
                    // the last joystick input; it has no stop-within-2-units step.
                    if (isABallAroundTarget())
                    {
             
                        UpdateJoystickDirBasedOnTarget();
                    }

                    HandleKickState();

                }
            }
            else if (Vector3.Distance(player.transform.position, targetPos) < veryCloseThreshold)
            {
                if (currentKickState != KickState.None || teamMate == null || teamMate.playerKick.currentBallHit == null)
                {

                    // Check if should kick or not

                    if (currentKickState == KickState.None)
                    {
                        if (isABallAroundTarget())
                        {
                            currentKickState = KickState.PreparingToKick;
                        }
                    }


                    if (isABallAroundTarget())
                    {
                        UpdateJoystickDirBasedOnTarget();
                    }

                    HandleKickState();

                }



            }







            // reset timer



            if (tStandUp <= 0){
                tStandUp = refreshRateStandUp;
            }

            if (tRoll <= 0){
                tRoll = refreshRateRoll;
            }



            if (wanderCooldownMeter <= 0)
            {
                wanderCooldownMeter = wanderCooldownMax;
            }


            if (tSetTarget <= 0)
            {
                tSetTarget = refreshRateSetTarget;
            }

            if (tUpdateJoyStick <= 0)
            {
                tUpdateJoyStick = refreshRateUpdateJoystick;
            }

            if (timeSinceKickForKick <= 0)
            {
                 // Solo refills the kick gate with the difficulty's refreshRateKick.
                 timeSinceKickForKick = refreshRateKick;
            }
        }








        private  void HandleKickState()
        {
          
            // None needs no action, so the default case does nothing; PreparingToKick and Release
            // each take one call, and Aim lasts until timeLeftToAim runs out.
            switch (currentKickState)
            {
                default:
                    break;

                //--------------------------------------------------------------------------
                case KickState.PreparingToKick:

                        // Find a good Aim

                        Vector3 directionToAIm = aiController.GetYourActiveHoles()[0].transform.position - player.transform.position;

                        Vector2 dirAim = new Vector2(directionToAIm.x, directionToAIm.z).normalized;


                        // Pressing kick moves the state to Aim; the actual shot comes from
                        // ReleaseKick in Aim or Release.
                        aiController.PressKick();
                        previousKickState = currentKickState;
                        currentKickState = KickState.Aim;
                        // Make sure AI comes back on track if they were trying to roll 
                        timeSinceLastKickForRoll = 1;




                    // Resets the aim countdown per kick; with a 0.1 s tick, 1 s of aim is about
                    // ten Aim ticks.
                    timeLeftToAim = aimTimeAfterKick;

                    // The offset is fixed for this kick, so the aim is off by the same angle for
                    // the whole aim, within ±randomness.
                    currentRandomness = Random.Range(-randomness, randomness);

                    break;

                //--------------------------------------------------------------------------
                case KickState.Aim:

                    // If no ball was caught by the press, the kick is released at once and the bot
                    // does the same short wander as after a normal release.
                    if (player.playerKick.currentBallHit == null)
                    {
                      
                        aiController.ReleaseKick();
                        SetRandomPosAsNewTargetInValidPos();
                        wanderAfterKick = true;
                        strategy = Strategy.Wander;
                        wanderDuration = Random.Range(minBoundForRelease, maxBoundForRelease);
                        currentKickState = KickState.None;
                        timeSinceLastKickForRoll = 1;
                        break;
                    }

                    // The tick decrements this timer while it is positive; adding the tick back
                    // here cancels that, so the kick gate does not run down during aiming.
                    timeSinceKickForKick += TimeData.TickRate;

                    timeLeftToAim -= TimeData.TickRate;


                    // While aiming, the joystick points at the first active hole each tick; with
                    // no holes the joystick keeps its last input.
                    if (timeLeftToAim > 0)
                        {

                        var holes =  aiController.GetYourActiveHoles();

                        if (holes.Count > 0)
                        {
                            Vector3 directionTohole = holes[0].transform.position - player.transform.position;

                            Vector2 dirToHole = new Vector2(directionTohole.x, directionTohole.z).normalized;
                            if (randomness != 0)
                            {
                                // MathUtils.Rotate turns the aim by the fixed per-kick offset,
                                // skipped when randomness is zero.
                                dirToHole = MathUtils.Rotate(dirToHole, currentRandomness);
                            }


                            aiController.GiveJoystickInput(dirToHole);
                        }
                        }
                        else
                        {
                        
                            previousKickState = currentKickState;
                            // The move to Release only changes state; ReleaseKick is called on the
                            // next HandleKickState call.
                            currentKickState = KickState.Release;
                            timeSinceLastKickForRoll = 1;
                    }
                        break;

                    //--------------------------------------------------------------------------
                    case KickState.Release:


                        // After the shot the bot picks a random point on its back third and
                        // wanders there briefly before Attack resumes.
                        aiController.ReleaseKick();
                        SetRandomPosAsNewTargetInValidPos();
                        wanderAfterKick = true;
                        strategy = Strategy.Wander;
                        wanderDuration = Random.Range(minBoundForRelease, maxBoundForRelease);
                        currentKickState = KickState.None;

                        break;

                    //--------------------------------------------------------------------------
                }
            
            }

        private void HandleTargetType(TargetType targetType)
        {
            // Handles steering for the tick's target kind: None means defend or roam, and Ball
            // means approach and push the chosen ball.
            switch (targetType)
            {
                    


                case TargetType.None:

                    // In defense, steering waits for tSetTarget so the defense point set earlier
                    // this tick is used.
                    if (strategy== Strategy.DefenseTennis) {
                    if (tSetTarget <= 0) {
                            UpdateJoystickDirBasedOnTarget();
                        }
                    } else
                    {
                        // Outside defense with no ball target, the bot roams random back-third
                        // points and re-picks whenever it is within 4 units.
                        if (!hasSetRandomPos)
                        {
                            SetRandomPosAsNewTargetInValidPos();
                            hasSetRandomPos = true; 
                        }




                        

                        if (Vector3.Distance(targetPos, player.transform.position) < 4)
                        {
                            SetRandomPosAsNewTargetInValidPos();
                        }
                        if (tSetTarget <= 0)
                        {
                            UpdateJoystickDirBasedOnTarget();
                        }




                    }



                    break;
                case TargetType.Ball:


                    // On first arrival within 0.5 of the ball target, the joystick is pointed at
                    // the ball itself once, giving a push toward it.
                    if (Vector3.Distance(targetPos, transform.position) <= .5 && !hasReachBallTarget)
                    {
                       
                        hasReachBallTarget = true;
                        Vector3 directionToTarget = targetBall.transform.position - transform.position;
                        Vector2 dir = new Vector2(directionToTarget.x, directionToTarget.z);
                        aiController.GiveJoystickInput(dir);




                    } else if (Vector3.Distance(targetPos, transform.position) <= .5 && hasReachBallTarget)
                    {
                       

                        // After that push, staying within 0.5 sends zero input, so the bot waits
                        // at the spot.
                        aiController.GiveJoystickInput(Vector2.zero);
                    } 
                    else if  (tUpdateJoyStick <= 0 || Vector3.Distance(targetPos, transform.position) <=  5)
                    {
                       
                        // Farther away it re-steers when the joystick timer expires, or every tick
                        // once within 5 units so the final approach stays accurate.
                        UpdateJoystickDirBasedOnTarget();

                    }


                break;

                    
          

            }
        }

        /// <summary>
        /// Returns false as soon as any ball is incoming or idle on the bot's half, and true when
        /// there are no balls.
        /// </summary>
        private bool ShouldStayInDefense()
        {
            var balls = aiController.GetBallOnStage();
            if (balls.Count > 0)
            {
                foreach (var ball in balls)
                {
                    if (isMovingTowardsMyGoal(ball))
                    {
                        return false;
                    } else if (isBallIdleOnMySide(ball))
                    {
                        return false;
                    }
                }
            }

            return true;
        }
        /// <summary>
        /// Same as the solo test, but each ball check also requires the ball to be in this bot's z
        /// half.
        /// </summary>
        private bool ShouldStayInDefenseDuo()
        {
            var balls = aiController.GetBallOnStage();
            if (balls.Count > 0)
            {
                foreach (var ball in balls)
                {
                    if (isMovingTowardsMyGoalDuo(ball))
                    {
                        return false;
                    }
                    else if (isBallIdleOnMySideDuo(ball))
                    {
                        return false;
                    }
                }
            }

            return true;
        }
        /// <summary>
        /// Incoming balls take priority over idle ones, and the first matching ball in list order
        /// wins. Both fallback paths return None; the defense call only refreshes the point when
        /// tSetTarget has run out.
        /// </summary>
        private TargetType SetNewTargetTennis()
        {
            var balls = aiController.GetBallOnStage();
            foreach (var ball in balls)
            {
                if (isMovingTowardsMyGoal(ball)){

                  

                    // Behind the ball means between it and the bot's own back line, so the bot can
                    // meet it head-on; otherwise it circles round first.
                    if (BehindTheBall(ball))
                    {
                        Debug.Log("RUSH");
                        Vector3 rushTarget = RushTowardsBall(ball);
                        // Small shifts of the intercept point are ignored, so the 0.5 arrival
                        // logic in HandleTargetType is not reset every tick.
                        if (Vector3.Distance(rushTarget, targetPos) > 0.5f) {
                            hasReachBallTarget = false;
                            targetPos = rushTarget;
                        }
                      
                    } else
                    {
                        Debug.Log("Secondary");
                        RushTowardsSecondaryTarget(ball);
                    }
                    targetBall = ball;
                    return TargetType.Ball; 
                } 

            }


            // Idle balls 
            foreach (var ball in balls)
            {
                // Reached only when no ball is incoming; an idle ball on the bot's half becomes
                // the target.
                if (isBallIdleOnMySide(ball))
                {
                     targetIdleBall(ball);
                    targetBall = ball;
                    return TargetType.Ball;
                }

            }


            if (ShouldStayInDefense())
            {
             
                if (tSetTarget <= 0) {
                         SetDefenseTarget();
                    }
               
                return TargetType.None;
            }

            return TargetType.None;
        }


        private TargetType SetNewTargetTennisDuo()
        {
            var balls = aiController.GetBallOnStage();
            foreach (var ball in balls)
            {
                if (isMovingTowardsMyGoalDuo(ball))
                {
                    
                    if (BehindTheBall(ball))
                    {
                        // Unlike the solo version, the duo path always takes the new intercept
                        // point.
                        targetPos = RushTowardsBall(ball);
                    }
                    else
                    {
                        RushTowardsSecondaryTarget(ball);
                    }
                    targetBall = ball;
                    return TargetType.Ball;
                }

            }


            // Idle balls 
            foreach (var ball in balls)
            {
                if (isBallIdleOnMySideDuo(ball))
                {
                    targetIdleBall(ball);
               

   
   
                    targetBall = ball;





                    return TargetType.Ball;
                }

            }




            // Nothing to chase in this quadrant, so the defense point is refreshed and the bot
            // holds position.
            if (ShouldStayInDefenseDuo())
            {
                SetDefenseTargetDuo();
                return TargetType.None;
            }

            return TargetType.None;
        }
        /// <summary>
        /// Stands 0.5 units on the back-line side of the idle ball, so moving toward it pushes it
        /// toward the opponents.
        /// </summary>
        private void targetIdleBall(BallItem ball)
        {
            if (left)
            {
                targetPos = ball.transform.position + new Vector3(-.5f, 0, 0);
            } else
            {
                targetPos = ball.transform.position + new Vector3(.5f, 0, 0);
            }
        }
        /// <summary>
        /// Compares x only: on the left side the bot is behind when its x is below the ball's.
        /// </summary>
        private bool BehindTheBall(BallItem ball)
        {
            if (left)
            {
                if (player.transform.position.x < ball.transform.position.x)
                {
                    return true;
                }

                return false;
            } else
            {
                if (player.transform.position.x > ball.transform.position.x)
                {
                    return true;
                }

                return false;
            }
        }

        

        /// <summary>
        /// Returns where to meet an incoming ball. Far away, it leads the ball by a distance equal
        /// to the bot's current distance along the ball's flat direction. Example: ball at x = 2
        /// moving -x, bot at x = -6, gives x = -6. In duo play the result is pulled inside the
        /// bounds.
        /// </summary>
        private Vector3 RushTowardsBall(BallItem ball)
        {
            Vector3 ballPos = ball.transform.position;

            Vector3 vel = ball.BallController.GetTheoriticalVelocity();
            // Flattening velocity keeps the lead point at the ball's height; a zero velocity
            // normalizes to zero, so the lead is the ball's position.
            vel.y = 0;


            Vector3 res = ballPos;

            //Bounce Prediction bypass
            if (Vector3.Distance(ballPos,this.transform.position) > accuratePreShotDistance)
            {
                 res = ballPos +  (vel.normalized * Vector3.Distance(ballPos, this.transform.position));
            }
         

            if (!botAlone)
            {


                // An out-of-bounds lead in x is replaced by the midpoint of the back line and the
                // ball, moved one unit further back: minX -10 and ball x -4 give -8.
                if (res.x > maxX || res.x < minX)
                {
                    if (left)
                    {
                        res.x = (minX + ballPos.x) / 2 - 1;
                    }
                    else
                    {
                        res.x = (maxX + ballPos.x) / 2 + 1;
                    }
                }
                else
                {
                    // An in-bounds lead is moved 0.7 toward the back line, so the bot meets the
                    // ball slightly behind it.
                    if (left)
                    {
                        res.x += (0) - .7f;
                    }
                    else
                    {

                        res.x += (0) + .7f;
                    }
                }

                // A z lead past the wall becomes the midpoint of that wall and the ball, one unit
                // inward: maxZ 6, ball z 2 and vel.z > 0 give z = 3.
                if (res.z > maxZ || res.z < minZ)
                {
                    if (vel.z > 0)
                    {
                        res.z = (maxZ + ballPos.z) / 2 - 1;
                    } else
                    {
                        res.z = (minZ + ballPos.z) / 2 + 1;
                    }
                }
            }





            Debug.Log("target : " + res + " ball post ; " + ball.transform.position);
            // Only duo targets are clipped in x; the solo lead can fall outside the shrunk bounds.
            if (!botAlone)
            {
                return clip(res);
            }

            return res;



        }

        /// <summary>
        /// This circles to a point beside and past the ball, on the far side from the opponents'
        /// hole, so the bot ends up behind it. If that point is off-stage, it goes to the other side
        /// (the perpendicular flipped in x and z) and uses a shorter offset.
        /// </summary>
        private void RushTowardsSecondaryTarget(BallItem ball)
        {
            Vector3 dirBallToHole = aiController.GetYourActiveHoles()[0].transform.position - ball.transform.position;

            // The flat direction turned a quarter clockwise; its length is 1 only when dirBallToHole
            // has no vertical part.
            Vector3 perpVectorClockWise = new Vector3(dirBallToHole.normalized.z, dirBallToHole.normalized.y, -dirBallToHole.normalized.x);

            
             float distanceIncrease = 2.3f;
             float distanceRotation = 1.4f;



            float multiplicator = 2f;
            // Example: ball at origin with the hole at +x gives the perpendicular (0,0,-1) and a
            // target of (-4.6, 0.5, 2.8), which is 4.6 behind the ball and 2.8 to the side.
            targetPos = clip(ball.transform.position - (perpVectorClockWise * distanceRotation * multiplicator + ((dirBallToHole.normalized) * distanceIncrease * multiplicator)));

            // We did not reach a valid target.
            if (!SingletonMB<LevelManagerServer>.Instance.stageBound.IsInside(targetPos))
            {
                // Same ball and hole give the fallback (-3.45, 0.5, -2.1); clip limits only x, so
                // its z is not checked again.
                targetPos = clip(ball.transform.position - (new Vector3(-perpVectorClockWise.x, perpVectorClockWise.y, -perpVectorClockWise.z) * distanceRotation*1.5f + ((dirBallToHole.normalized) * distanceIncrease*1.5f)));
            }
        }

        /// <summary>
        /// Incoming means moving toward the bot's back line while already past that side's reaction
        /// line. On the right side, a ball at x = -2 moving +x counts, since -2 &gt; -2.95.
        /// </summary>
        private bool isMovingTowardsMyGoal(BallItem ball)
        {
            Vector3 ballPos = ball.transform.position;

            Vector3 vel = ball.BallController.GetTheoriticalVelocity();
          

            if (left)
            {
                if (ballPos.x < leftReactionBoundSolo && vel.x  < 0) {

                    return true;
                }
              

                return false;
            } else
            {
                if (ballPos.x > rightReactionBoundSolo && vel.x > 0)
                {

                    return true;
                }


                return false;
            }

      
        }

        /// <summary>
        /// Adds the quadrant split: on the left, pair 0 handles z ≥ 0 and pair 3 handles z ≤ 0, so
        /// a ball at z = 0 counts for both.
        /// </summary>
        private bool isMovingTowardsMyGoalDuo(BallItem ball)
        {
            Vector3 ballPos = ball.transform.position;
           
            Vector3 vel = ball.BallController.GetTheoriticalVelocity();



            if (left)
            {
                if (ballPos.x < leftReactionBoundDuo && vel.x < 0)
                {
                    if (ballPos.z >= 0 && tennisPairID == 0)
                    {
                        return true;
                    } else if (ballPos.z <= 0 && tennisPairID == 3)
                    {
                        return true;
                    }

                    return false;

                }


                return false;
            }
            else
            {
                if (ballPos.x > rightReactionBoundDuo && vel.x > 0)
                {
                    if (ballPos.z >= 0 && tennisPairID == 1)
                    {
                        return true;
                    }
                    else if (ballPos.z <= 0 && tennisPairID == 2)
                    {
                        return true;
                    }

                    return false;

                }


                return false;
            }


        }







        /// <summary>
        /// Gets the bot out of a roll when the target ball comes head-on: the two move opposite
        /// ways on one axis, and the ball is within 1.5 of the bot on the other axis.
        /// </summary>
        private void prematureEndRoll(BallItem targetBall)
        {
           

            float ballVelX = targetBall.BallController.GetTheoriticalVelocity().x;
            float ballVelZ = targetBall.BallController.GetTheoriticalVelocity().z;

            float ballPosX = targetBall.transform.position.x;
            float ballPosZ = targetBall.transform.position.z;


            float playerVelX = player.playerController.GetTheoriticalVelocity().x;
            float playerVelZ = player.playerController.GetTheoriticalVelocity().z; 

            float playerPosX = player.transform.position.x;
            float playerPosZ = player.transform.position.z;


            float acceptableRangeOfIgnoranceX = 1.5f;
            float acceptableRangeOfIgnoranceZ = 1.5f;

            // Opposite signs are needed; a zero velocity on either side never counts as head-on.
            bool correctDirectionX = (ballVelX > 0 && playerVelX < 0) || (ballVelX < 0 && playerVelX > 0);
            bool correctDirectionZ = (ballVelZ > 0 && playerVelZ < 0) || (ballVelZ < 0 && playerVelZ > 0);

            // Example: ball moving +x at 5, bot moving -x at 3, ball z 1.0 and bot z 0.2 give a
            // gap of 0.8 < 1.5, so the roll ends.
            if ( correctDirectionX   && ballPosZ < playerPosZ + acceptableRangeOfIgnoranceZ && ballPosZ > playerPosZ - acceptableRangeOfIgnoranceZ)
            {
                aiController.QuickPressRoll();
            }
            else if (correctDirectionZ && ballPosX < playerPosX + acceptableRangeOfIgnoranceX && ballPosX > playerPosX - acceptableRangeOfIgnoranceX) {
                aiController.QuickPressRoll();
            }
        }
        /// <summary>
        /// The same QuickPressRoll call is used here both to start a roll and to get up from one.
        /// The 4-unit start and 3-unit stop distances leave a gap, so a bot near the boundary does
        /// not toggle every tick.
        /// </summary>
        private void RollingHandler(TargetType targetType)
        {
            // With no target, a rolling bot gets up once the stand-up gate opens; otherwise
            // nothing happens.
            if (targetType == TargetType.None && player.CurrentState() == PlayerState.Rolling && tStandUp <= 0)
            {
                aiController.QuickPressRoll();
                isRolling = false;
                return;
            }
            else if (targetType == TargetType.None)
            {
                return;
            }

          

            if (player.CurrentState() != PlayerState.Rolling && Vector3.Distance(player.transform.position, targetPos) >= distanceToRoll)
            {

                // Starting a roll waits for the roll gate and for the one-second post-kick
                // lockout, so the bot does not roll away right after kicking.
                if (tRoll <= 0 && timeSinceLastKickForRoll <= 0)
                {
                    aiController.QuickPressRoll();
                    isRolling = true;
                }
            }
            else if (player.CurrentState() == PlayerState.Rolling && Vector3.Distance(player.transform.position, targetPos) < distanceToStandUp && tStandUp <= 0)
            {
                // Close to the target while rolling, the bot gets up so it can walk the last few
                // units.
                aiController.QuickPressRoll();
            }
        }


        /// <summary>
        /// Idle means strictly on the bot's half (x = 0 counts for neither) and slower than
        /// magnitudeBound.
        /// </summary>
        private bool isBallIdleOnMySide(BallItem ball)
        {
            Vector3 pos =  ball.transform.position;

            Vector3 vel= ball.BallController.GetTheoriticalVelocity();
            var magnitude = vel.magnitude;

            if (left)
            {
                if (pos.x < 0 && magnitude < magnitudeBound)
                {
                    return true;
                }

                return false;
            } else
            {
                if (pos.x > 0 && magnitude < magnitudeBound)
                {
                    return true;
                }

                return false;
            }
        }
        private bool isBallIdleOnMySideDuo(BallItem ball)
        {
            Vector3 pos = ball.transform.position;

            Vector3 vel = ball.BallController.GetTheoriticalVelocity();
            var magnitude = vel.magnitude;

            if (left)
            {
                if (pos.x < 0 && magnitude < magnitudeBound)
                {

                    // The duo idle split gives z = 0 to the upper pair, unlike the incoming test,
                    // where z = 0 matches both pairs.
                    if (pos.z >= 0 && tennisPairID == 0)
                    {
                        return true;
                    }
                    else if (pos.z < 0 && tennisPairID == 3)
                    {
                        return true;
                    }

                    return false;


                }

                return false;
            }
            else
            {
                if (pos.x > 0 && magnitude < magnitudeBound)
                {
                    if (pos.z >= 0 && tennisPairID == 1)
                    {
                        return true;
                    }
                    else if (pos.z < 0 && tennisPairID == 2)
                    {
                        return true;
                    }

                    return false; 

                }

                return false;
            }
        }



        /// <summary>
        /// A ball counts as visible only with y strictly above 0, so a ball at or below stage
        /// height is treated as absent.
        /// </summary>
        private bool BallVisibilityCheck()
        {
            var balls = aiController.GetBallOnStage();
            if (balls.Count > 0)
            {
                foreach (var ball in balls)
                {
                    if (ball.transform.position.y > 0)
                    {
                        return true;
                    }
                }
            }

            return false;
        }


        private void UpdateJoystickDirBasedOnTarget()
        {
            Vector3 dir3 = targetPos - player.transform.position;
            // The flat vector is passed unnormalized, so its length shrinks as the bot nears the
            // target.
            Vector2 dir = new Vector2(dir3.x, dir3.z);
            aiController.GiveJoystickInput(dir);
        }


        /// <summary>
        /// Editor menu helper that takes any stage point from the controller, without the own-half
        /// limit.
        /// </summary>
        [ContextMenu("GetRandomPosOnStage")]
        private void SetRandomPosAsNewTarget()
        {
            targetPos = aiController.GetRandomStagePos();
        }
        /// <summary>
        /// Picks a point in the back third of the bot's half: with minX = -10 and z bounds ±6, x is
        /// in [-10, -6.67] and z in [-3, 3].
        /// </summary>
        private void SetRandomPosAsNewTargetInValidPos()
        {
            if (left)
            {
                float rX = UnityEngine.Random.Range(minX, minX * 2 / 3);
                float rZ = UnityEngine.Random.Range(minZ / 2, maxZ / 2);

                targetPos = new Vector3(rX, 0.5f, rZ);
            } else
            {
                float rX = UnityEngine.Random.Range(maxX * 2 / 3, maxX);
                float rZ = UnityEngine.Random.Range(minZ / 2, maxZ / 2);

                targetPos = new Vector3(rX, 0.5f, rZ);
            }
        }

        /// <summary>
        /// Returns null when no other player is grounded.
        /// </summary>
        public PlayerItem GetClosestPlayer()
        {
            var players = SingletonMB<LevelManagerServer>.Instance.PlayersItem;
            PlayerItem closest = null;
            float minDistance = 1000;

            // The first grounded player found sets minDistance, and only a closer one replaces it.
            for (int i = 0; i < players.Count; i++)
            {
                if (player != players[i] && players[i].ItemController.Grounded)
                {
                    if (closest == null)
                    {
                        closest = players[i];
                        minDistance = Vector3.Distance(players[i].transform.position, player.transform.position);
                    }
                    else if (closest != null && Vector3.Distance(players[i].transform.position, player.transform.position) < minDistance)
                    {
                        minDistance = Vector3.Distance(players[i].transform.position, player.transform.position);
                        closest = players[i];
                    }
                }
            }

            return closest;
        }

        public PlayerItem GetRandomPlayer()
        {
            var players = SingletonMB<LevelManagerServer>.Instance.PlayersItem;


            List<PlayerItem> availablePlayers = new List<PlayerItem>();

            for (int i = 0; i < players.Count; i++)
            {
                if (player != players[i] && players[i].ItemController.Grounded)
                {
                    availablePlayers.Add(players[i]);
                }
            }

            if (availablePlayers.Count == 0)
            {
                return null;
            }

            // Random.Range with ints excludes the upper bound, so each grounded candidate is
            // equally likely.
            return availablePlayers[UnityEngine.Random.Range(0, availablePlayers.Count)];
        }



        protected override void OnStateChange()
        {
            PlayerState currentState = player.CurrentState();
            PlayerState previousState = player.PreviousState();

            if (currentState == PlayerState.Walking)
            {
                // After getting up from a roll or a death, or after a pending impact, the bot
                // re-targets and steers at once, with the duo targeting when paired with a bot.
                if (previousState == PlayerState.Dying || previousState == PlayerState.Rolling || shouldStandUp)
                {
                    if (botAlone)
                    {
                        SetNewTargetTennis();
                    }
                    else
                    {
                        SetNewTargetTennisDuo();
                    }
                    // The targeting calls' return value is ignored here; only their writes to
                    // targetPos and targetBall are used.
                    UpdateJoystickDirBasedOnTarget();


                   


                    shouldRoll = true;
                    shouldStandUp = false;
                }
            }


        }

        /// <summary>
        /// Reset only re-sets shouldRoll, so enabling the component does not clear targets, timers
        /// or kick state.
        /// </summary>
        public void OnEnable()
        {
            Reset();
        }
       
      
    }
}
