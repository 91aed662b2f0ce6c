/*
 * Drives a player's kick each tick. It picks the nearest valid ball or other player inside a
 * forward cone as targetBall. A kick press starts a timed sequence in kickEvents that either
 * lunges at the target or hops forward, then holds the target in an aim phase steered by a spring
 * module, and finally shoots it. The State field selects the per-tick routine ProcessAbility runs,
 * and the usual order is moveToTargetBall or moveForward, then none, aim, shoot and none again.
 * When two kickers collide, InterKick pushes both apart through pushBack. Cooldown and post-kick
 * immunity are absolute Time.time deadlines.
 */
using DG.Tweening;
using MoreMountains.Tools;
using DralaLio.BallComponent;
using DralaLio.CameraComponents;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
namespace DralaLio.PlayerComponents
{
    [AddComponentMenu("DralaLio/Player/Abilities/Player Kick")]
    public class PlayerKick : CharacterAbility
    {
        /// <summary>
        /// Selects which per-tick routine ProcessAbility runs; GetKickState also reports it cast to
        /// a byte.
        /// </summary>
        public KickStateValues State;

        public Vector3 modelDir = Vector3.zero;

        /// <summary>
        /// Seconds elapsed in the forward hop: StartMoveForward sets it to 0 and each MoveForward
        /// call adds one tick until it reaches forwardJumpDuration.
        /// </summary>
        private float forwardJumpTime;

        /// <summary>
        /// timeSinceStart counts aim time against aimTime, and timeSincePushBackStart counts
        /// push-back time against interKickDuration.
        /// </summary>
        private float timeSinceStart, timeSincePushBackStart;

        /// <summary>
        /// StartPushBack captures these push-back parameters and PushBack() replays them each tick;
        /// the player keeps facing _otherKickerPushBack during and after the push.
        /// </summary>
        private Vector3 _dirPushBack;
        private float _forceMultiplierPushBack;
        private PlayerKick _otherKickerPushBack;

        /// <summary>
        /// Shot direction on the XZ plane. StartKickAim seeds it from the kicker-to-target vector,
        /// then the spring module and aim assist update it. Shoot passes it normalized to
        /// GetKicked, and GetKickState reports it.
        /// </summary>
        private Vector2 aimDir;

        public Transform spawnPos;

        [Header("Pre-Kick")]
        public float maxDistFromInvisibleWall;
        /// <summary>
        /// Full width of the targeting cone in degrees; FindClosestBall accepts targets within half
        /// of it on either side of the facing, e.g. 120 admits up to 60 degrees off. Football mode
        /// replaces it with tennisAngle.
        /// </summary>
        public float preKickRayCastAngle;
        /// <summary>
        /// Added to maxDistanceToConnect to give the targeting reach; MoveToTarget drops its lock
        /// beyond that sum plus 0.45, multiplied by the kicker's scale.
        /// </summary>
        public float offsetMaxDistanceToConnect;

            // ATTENTION : variable between 0 and 1 !
        public float distanceWeight;
        public bool prioratizePlayer = false;
        public float angleBetweenWeight;
        /// <summary>
        /// Lunge speed toward the locked body, applied each tick in MoveToTarget.
        /// </summary>
        public float forwardJumpConnectSpeedLockedTarget;

            [Header("Cooldown")]
        /*--------------------------- KICK COOL DOWN ---------------------------*/
        public float kickCooldownDuration;
        /// <summary>
        /// Cooldown applied as soon as a kick starts; a kick that connects replaces it with
        /// kickCooldownDuration in ResetKick.
        /// </summary>
        public float kickFailCooldownDuration = 0.0f;
        /// <summary>
        /// Absolute Time.time after which CanKickCooldown allows a kick; 0 means no pending
        /// cooldown.
        /// </summary>
        private float kickCooldownTime = 0f;

        [Header("New Kick")]
        public float kickRayCastAngle;
        public float maxDistanceToConnect;
        /// <summary>
        /// Distance at which MoveToTarget stops lunging and snaps both bodies into contact.
        /// </summary>
        public float minDistBetweenBalls;
        /// <summary>
        /// The body held by the current kick. StartMoveToTarget copies it from targetBall, and
        /// StartShoot, MoveToTarget's release branch and Reset set it back to null.
        /// </summary>
        public ComponentManager currentBallHit;
        /// <summary>
        /// Candidate chosen by targeting every tick; UpdateTarget keeps it fixed while the player
        /// is in the Kick state.
        /// </summary>
        public ComponentManager targetBall;

        public AnimationCurve forwardJump;
        public float forwardJumpDuration;
        public float forwardJumpSpeed;
        public float forwardJumpConnectSpeed;

        [Space]
        [Header("Aim")]
        private Vector3 initialDir;
        public float aimRotationSpeed;
        public float aimTime;
        /// <summary>
        /// Full width in degrees of the aim arc, split evenly around initialDir into aimMaxDir and
        /// aimMinDir.
        /// </summary>
        public float aimMaxAngle;
        protected Vector2 aimMaxDir;
        protected Vector2 aimMinDir;
        /// <summary>
        /// Set when aim starts and cleared when KickAim finds nobody holding the body, so
        /// StartShoot and Reset then skip Shoot.
        /// </summary>
        protected bool canShootAfterAim;
        public int maxAimRotSpeed;
        public float aimSpringK;
        public float aimSpringDampingCoef;
        private SpringAimModule aimModule;
        /// <summary>
        /// The target's speed state, taken when the lunge begins and again on contact; Shoot turns
        /// it into a priority for the new speed state.
        /// </summary>
        private SpeedState ballHitLastState;

        [Space]
        [Header("Inter Kick")]
        /*------------------------------ PUSH BACK -----------------------------*/
        public Coroutine pushBackCoroutine;

        public AnimationCurve interKickPushBack;
        public float interKickSpeed;
        public float interKickDuration;

        /// <summary>
        /// Absolute Time.time until which IsImuneAfterKick returns true; ResetKick sets it and
        /// ResetOnKill zeroes it.
        /// </summary>
        private float imuneAfterKickTime = 0f;
        public float imuneAfterKickDuration = 0.5f;

        public PlayerKick lastPlayerKicked;
        /// <summary>
        /// Index into gamePhysicData.interKickMultiplicator. StartPushBack caps it at 2 and
        /// ForgetInterKickCount resets it to 0, so that array needs at least three entries.
        /// </summary>
        public int interKickCount;
        public Coroutine forgetInterKickCountCoroutine;
        public float timeToForgetInterKickCount;

        [Space]
        /*------------------------------ IMPACT -----------------------------*/
        public float shakeDur;
        public float shakeAmp;
        public float kickPunchStrengthEnd;
        public float kickPunchStrengthEndDur;
        public float kickPunchStrengthInitial;
        public float kickPunchStrengthInitialDur;

        public float timeSlowDelay;
        /*------------------------------- END -------------------------------*/

        private EventSystemTrigger kickEvents;

        private Vector2 _movement;
        private bool _kickActionStart;
        private bool _kickActionPressed;

        /// <summary>
        /// Cone width that replaces preKickRayCastAngle in Football mode.
        /// </summary>
        public float tennisAngle = 250f;

        #region Initialization

        public override void PreInitialization(PlayerItem playerItem)
        {
            base.PreInitialization(playerItem);
            KickEventsInit();
        }

        /// <summary>
        /// Builds the kick timeline from one tick length t: StartMoveToTarget at 0,
        /// StartMoveForward at 5t and StartKickIfTarget at 10t, over a span of 31t. The times are
        /// dictionary keys added through a collection initializer, so two equal times would throw.
        /// </summary>
        private void KickEventsInit()
        {
            float tickRate            = 0.016979592f;

            float start               = tickRate * 0f;
            float moveToTargetTime    = tickRate * 5f;
            float startKickIfTargetEvent = tickRate * 10f;
            float whole               = tickRate * 31;

            var eventTimes = new Dictionary<float, System.Action> { { start, StartMoveToTarget }, { moveToTargetTime, StartMoveForward }, { startKickIfTargetEvent, StartKickIfTarget } };
            kickEvents = new EventSystemTrigger(whole, eventTimes);

            if (SingletonMB<GameType>.Instance.gameModeData.multiplayerGameMode == MultiplayerGameMode.Football)
            {
                preKickRayCastAngle = tennisAngle;
            }
        }


        public override void Initialization()
        {
            // Subscribes OnStateChange so that leaving the Kick state resets the kick; OnDestroy
            // removes the handler.
            aimModule = new SpringAimModule(aimSpringK, aimSpringDampingCoef, maxAimRotSpeed);
            _playerItem.StateManager.GetStateMachine().OnStateChange += OnStateChange;
            base.Initialization();
        }
        #endregion

        #region Player Input
        /// <summary>
        /// Latches this tick's stick vector, kick-down edge and held-kick flag for ProcessAbility;
        /// when the ability is not permitted, the previous values stay.
        /// </summary>
        protected override void HandleInput()
        {
            if (!AbilityPermitted)
            {
                return;
            }

            _movement = thisTickInput.Move;
            _kickActionStart = thisTickInput.KickDown;
            _kickActionPressed = thisTickInput.Kick;
        }
        #endregion

        #region Ability

        /// <summary>
        /// Per-tick order: refresh the target, start a kick on the press edge, run the current
        /// state's routine, then advance the kick timeline.
        /// </summary>
        public override void ProcessAbility()
        {
            if (!AbilityPermitted)
            {
                return;
            }

            // Runs even during a kick, but UpdateTarget ignores changes while in the Kick state,
            // so the target that was valid at the press is kept.
            CheckForTarget();

            if (_kickActionStart)
            {
                InitiateKick();
            }

            switch (State)
            {
                case KickStateValues.moveForward:
                    MoveForward();
                    break;
                case KickStateValues.moveToTargetBall:
                    MoveToTarget();
                    break;
                case KickStateValues.aim:
                    KickAim();
                    break;
                case KickStateValues.shoot:
                    // StartShoot returns State to none, so this case runs a single time per kick.
                    StartShoot();
                    _playerItem.GetPlayerPickable().TriggerIdoleBoostPause();
                    break;
                case KickStateValues.pushBack:
                    PushBack();
                    break;
                case KickStateValues.none:
                    break;
            }
            // Advances the timeline built in KickEventsInit by one tick, which lets its staged
            // callbacks fire.
            kickEvents.Update(TimeData.TickRate);
        }

        /// <summary>
        /// Cancels any kick in progress and settles the held body. During aim, the body is shot if
        /// aim ended normally and it is still active; otherwise a held player stands up. After
        /// contact in state none, an idle body is released and stood up, while a moving active one
        /// is shot. The lock, state and push-back are then cleared.
        /// </summary>
        public void Reset()
        {
            kickEvents.Reset();

            if(currentBallHit != null)
            {
                if (State == KickStateValues.aim)
                {
                    if (canShootAfterAim && currentBallHit.gameObject.activeSelf)
                    {
                        Shoot();
                    }
                    else
                    {
                        if (currentBallHit is PlayerItem playerHit)
                        {
                            playerHit.GetPlayerStanding().StandUp();
                        }
                    }
                }
                else if (State == KickStateValues.none && currentBallHit.BallSpeedState.speedState == SpeedState.Idle)
                {
                    currentBallHit.SetKicker(null);
                    if (currentBallHit is PlayerItem playerHit)
                    {
                        playerHit.GetPlayerStanding().StandUp();
                    }
                }
                else if (State == KickStateValues.none && currentBallHit.BallSpeedState.speedState != SpeedState.Idle && currentBallHit.gameObject.activeSelf)
                {
                    Shoot();
                }

                UpdateCurrentBallHit(null);
            }

            State = KickStateValues.none;

            StopPushBack();

            currentBallHit = null;
        }

        /// <summary>
        /// On the kicker's death, releases the held body by shooting it if aiming, or if this
        /// kicker is recorded as kicking it. It then clears the target and zeroes cooldown and
        /// immunity, so both read as expired.
        /// </summary>
        public void ResetOnKill()
        {
            if(State == KickStateValues.aim)
            {
                if(currentBallHit != null)
                {
                    Shoot();
                }
            }
            else if (currentBallHit != null && currentBallHit.IsGettingKicked() && currentBallHit.gettingKickedBy == this)
            {
                Shoot();
            }


            UpdateTarget(null);
            StopKickCoolDown();
            StopImuneAfterKickCoroutine();
        }

        private RaycastHit rayHit;
        private ComponentManager hitItem;
        private List<ComponentManager> ballInRange = new List<ComponentManager>();

        public bool testNewKick = true;

        private void CheckForTargetOld()
        {
            ballInRange.Clear();
            modelDir = GetModelDir();

            Vector2 rayDir = MathUtils.Rotate(new Vector2(modelDir.x, modelDir.z), -preKickRayCastAngle / 2);
            Vector3 rayCastDir = new Vector3(rayDir.x, 0, rayDir.y).normalized;

            int rayCount = Mathf.RoundToInt(16 * transform.localScale.x);
            int playerColliderRayCount = Mathf.RoundToInt(6 * transform.localScale.x);

            hitItem = null;
            for (int i = 0; i < rayCount; i++)
            {
                float reachFactor;
                if (i < playerColliderRayCount / 2 || i >= rayCount - playerColliderRayCount / 2)
                {
                    reachFactor = 0.75f;
                }
                else
                {
                    reachFactor = 1f;
                }

                Vector3 from = transform.position - new Vector3(0, 0.5f, 0) * (transform.localScale.x - 1);
                float raycastDistance = (maxDistanceToConnect + offsetMaxDistanceToConnect) * transform.localScale.x * reachFactor;

                bool _hitDetect = Physics.Raycast(from, rayCastDir, out rayHit, raycastDistance, (int)SingletonMB<GameType>.Instance.gameGeneralData.ballLayer);

                if (_hitDetect)
                {
                    hitItem = rayHit.collider.GetComponentInParent<ComponentManager>();

                    if (!ballInRange.Contains(hitItem) && hitItem != _playerItem)
                    {
                        if (hitItem is PlayerItem playerHit)
                        {
                            if (!SingletonMB<GameType>.Instance.gameModeData.CompareMultiplayerType(MultiplayerType.N2) || playerHit.Team != _playerItem.Team)
                            {
                                ballInRange.Add(hitItem);
                            }
                        }
                        else
                        {
                            ballInRange.Add(hitItem);
                        }
                    }
                }

                rayDir = MathUtils.Rotate(rayDir, preKickRayCastAngle / (rayCount));
                rayCastDir = new Vector3(rayDir.x, 0, rayDir.y).normalized;
            }

            float minAngleDist = 360f;
            closest = null;
            for (int i = 0; i < ballInRange.Count; i++)
            {
                Vector3 rel = ballInRange[i].transform.position - transform.position;
                float angleDiff = (Vector3.Angle(modelDir.normalized, rel.normalized)) / (preKickRayCastAngle / 2);
                float distance = Vector3.Distance(transform.position, ballInRange[i].transform.position) / (maxDistanceToConnect + offsetMaxDistanceToConnect);
                distance *= distanceWeight;
                angleDiff *= angleBetweenWeight;
                if (angleDiff + distance < minAngleDist)
                {
                    closest = ballInRange[i];
                    minAngleDist = angleDiff + distance;
                }
            }

            UpdateTarget(closest);
        }

        private ComponentManager closest = null;
        private void CheckForTargetNew()
        {
            FindClosestBall();
        }

        private void CheckForTarget()
        {
            testNewKick = true;
            if (testNewKick)
            {
                CheckForTargetNew();
            }
            else
            {
                CheckForTargetOld();
            }
        }

        /// <summary>
        /// Gathers every server ball and every player except this one as targeting candidates, so
        /// the kicker never targets itself.
        /// </summary>
        private List<GameObject> GetAllBallsAndPlayer(bool getPlayers = true, bool getBalls = true)
        {
            List<GameObject> trackedBalls_ = new List<GameObject>();

            if (getBalls)
            {
                foreach (BallItem item in SingletonMB<LevelManagerServer>.Instance.Balls.Values)
                {
                    trackedBalls_.Add(item.gameObject);
                }
            }

            if (getPlayers)
            {
                List<PlayerItem> players = SingletonMB<LevelManagerServer>.Instance.PlayersItem;
                for (int i = 0; i < players.Count; i++)
                {
                    if (_playerItem != players[i]) // Ball shall not grab itself
                    {
                        trackedBalls_.Add(players[i].gameObject);
                    }
                }
            }

            return trackedBalls_;
        }

        /// <summary>
        /// Cached candidates, refreshed by UpdateTrackBalls; they stay null until Time.time first
        /// passes 0.1, a case FindClosestBall checks.
        /// </summary>
        List<GameObject> trackedBalls;
        /// <summary>
        /// Sorts the candidates by squared distance and keeps the first that is at least 0.05 away,
        /// within the unscaled reach, inside half the cone, and not a teammate in N2 mode. If none
        /// matches, the target is cleared. Example: reach 3 and cone 120; a ball 2 away at 70
        /// degrees off the facing fails (70 &gt; 60), so the next one by distance is tried.
        /// </summary>
        private void FindClosestBall()
        {
            UpdateTrackBalls();
            if (trackedBalls == null || trackedBalls.Count == 0)
            {
                return;
            }

            // Squared distance gives the same order as distance without a square root.
            List<GameObject> sortedBalls = trackedBalls.OrderBy(b => (b.transform.position - _playerItem.transform.position).sqrMagnitude).ToList();
            if (sortedBalls.Count() == 0)
            {
                return;
            }

            GameObject ballToKick = null;
            for (int i = 0; i < sortedBalls.Count(); i++)
            {
                ballToKick = sortedBalls[i];

                float ballDistance = (ballToKick.transform.position - transform.position).magnitude;
                if (ballDistance < 0.05)
                {
                    ballToKick = null;
                    continue;
                }

                if (ballDistance > maxDistanceToConnect + offsetMaxDistanceToConnect)
                {
                    ballToKick = null;
                    continue;
                }

                if (getAngleTo(ballToKick) < preKickRayCastAngle / 2)
                {
                    PlayerItem playerHit = ballToKick.GetComponent<PlayerItem>();
                    if (playerHit != null && SingletonMB<GameType>.Instance.gameModeData.CompareMultiplayerType(MultiplayerType.N2) && playerHit.Team == _playerItem.Team)
                    {
                        ballToKick = null;
                        continue;
                    }

                    break;
                }

                ballToKick = null;
            }

            if (ballToKick == null)
            {
                UpdateTarget(null);
                return;
            }

            ComponentManager ballToKickManager = ballToKick.GetComponent<ComponentManager>();
            UpdateTarget(ballToKickManager);
        }

        /// <summary>
        /// Rebuilds the candidate list at most once every 0.1 seconds of Time.time; between
        /// refreshes the cached GameObjects are reused.
        /// </summary>
        private void UpdateTrackBalls()
        {
            if (Time.time > lastUpdated + 0.1)
            {
                trackedBalls = GetAllBallsAndPlayer();
                lastUpdated = Time.time;
            }
        }

        private float lastUpdated;

        /// <summary>
        /// Unsigned angle in degrees, from 0 to 180, between the facing from GetModelDir and the
        /// direction to go.
        /// </summary>
        private float getAngleTo(GameObject go)
        {
            Vector3 to = (go.transform.position - transform.position).normalized;
            Vector3 facing = GetModelDir();
            return Vector3.Angle(to, facing);
        }

        /// <summary>
        /// While grabbing a ball, the facing is the current velocity direction; otherwise it is the
        /// model's forward. A zero velocity gives a zero vector.
        /// </summary>
        private Vector3 GetModelDir()
        {
            if (_playerItem.IsState(PlayerState.BallGrabbing))
            {
                return _playerItem.ItemController.GetCurrentVelocity().normalized;
            }
            else
            {
                return _model.transform.forward.normalized;
            }
        }

        /// <summary>
        /// Lunges toward the locked body each tick. Within minDistBetweenBalls it stops,
        /// repositions both bodies so their kick radii meet at a shared midpoint, marks the body as
        /// getting kicked by this kicker, and returns to none to wait for StartKickIfTarget. Beyond
        /// the scaled release distance it drops the lock instead.
        /// </summary>
        private void MoveToTarget()
        {
            Vector3 ballKickerToBall = currentBallHit.transform.position - transform.position;
            float ballDistance = ballKickerToBall.magnitude;
            _playerItem.ItemController.SetMovement(ballKickerToBall.normalized * forwardJumpConnectSpeedLockedTarget);

            if (ballDistance <= minDistBetweenBalls)
            {

                _playerItem.ItemController.SetMovement(Vector3.zero);

                Vector2 kickerXZ = new Vector2(transform.position.x, transform.position.z);
                Vector2 ballKickedXZ = new Vector2(currentBallHit.transform.position.x, currentBallHit.transform.position.z);
                Vector2 ballKickedToKicker = kickerXZ - ballKickedXZ;
                Vector2 kickerToBallKicked = ballKickedXZ - kickerXZ;
                Vector2 ballKickedRadiusToCheck = kickerXZ + kickerToBallKicked.normalized * _playerItem.BallSize.RadiusKick;
                Vector2 kickerRadiusToCheck = ballKickedXZ + ballKickedToKicker.normalized * currentBallHit.BallSize.RadiusKick;

                // Midpoint between the kicker's edge toward the body and the body's edge toward
                // the kicker. Example: kicker at x 0, body at x 3, both radii 1 and offsets 0. The
                // edges are at 1 and 2, the midpoint is 1.5, and the kicker moves to 0.5 and the
                // body to 2.5, touching at 1.5.
                Vector2 fromMidPoint = ballKickedRadiusToCheck + ((kickerRadiusToCheck - ballKickedRadiusToCheck) / 2);

                Vector2 newKickerPosXZ = fromMidPoint + ballKickedToKicker.normalized * (_playerItem.BallSize.RadiusKick + _playerItem.ItemController.radiusOffset);
                Vector2 newBallPosXZ = fromMidPoint - ballKickedToKicker.normalized * (currentBallHit.BallSize.RadiusKick + currentBallHit.ItemController.radiusOffset);

                transform.position = new Vector3(newKickerPosXZ.x, transform.position.y, newKickerPosXZ.y);
                currentBallHit.transform.position = new Vector3(newBallPosXZ.x, currentBallHit.transform.position.y, newBallPosXZ.y);

                currentBallHit.ItemController.StartGettingKicked(this);
                // Overwrites the speed state taken when the lunge began with the state at the
                // moment of contact.
                ballHitLastState = currentBallHit.BallSpeedState.GetSpeedState();
                State = KickStateValues.none;
            }
            else if (ballDistance >= (maxDistanceToConnect + offsetMaxDistanceToConnect + 0.45f) * transform.localScale.x)
            {
                UpdateCurrentBallHit(null);
                State = KickStateValues.none;
            }
        }

        /// <summary>
        /// Replaces targetBall unless it is the same, a kick is in progress, or a ray toward the
        /// new target hits the invisible-wall layer and that hit is too far from the target. The
        /// distance uses the hit point with its z replaced by the target's. Clearing to null is
        /// blocked only by an active kick.
        /// </summary>
        public void UpdateTarget(ComponentManager newTarget)
        {
            if (newTarget == targetBall)
            {
                return;
            }

            if (IsKicking())
            {
                return;
            }

            if (newTarget != null)
            {
                // The ray start drops 0.5 for each unit of scale above 1, e.g. 1 lower at scale 3;
                // at scale 1 it starts at the center.
                Vector3 from = transform.position - new Vector3(0, 0.5f, 0) * (transform.localScale.x - 1);
                Vector3 rel = newTarget.transform.position - transform.position;
                float dist = rel.magnitude;
                bool _hitDetect = Physics.Raycast(from, rel, out rayHit, dist, (int)SingletonMB<GameType>.Instance.gameGeneralData.invisibleWallLayer);
                if (_hitDetect)
                {
                    float distFromInvisibleWall = (new Vector3(rayHit.point.x, rayHit.point.y, newTarget.transform.position.z) - newTarget.transform.position).magnitude;
                    if (distFromInvisibleWall > maxDistFromInvisibleWall)
                    {
                        return;
                    }
                }
            }
            targetBall = newTarget;
        }

        private void UpdateCurrentBallHit(ComponentManager newBall)
        {
            currentBallHit = newBall;
        }

        /// <summary>
        /// Timeline callback at time 0: locks targetBall as currentBallHit, faces it and records
        /// its speed state; it does nothing without a target or while already lunging.
        /// </summary>
        public void StartMoveToTarget()
        {
            if (targetBall == null)
            {
                return;
            }


            if (State == KickStateValues.moveToTargetBall)
            {
                return;
            }

            State = KickStateValues.moveToTargetBall;
            UpdateCurrentBallHit(targetBall);

            _playerItem.GetPlayerOrientation().LookAt(targetBall.transform.position);

            ballHitLastState = currentBallHit.BallSpeedState.GetSpeedState();
        }

        /// <summary>
        /// Timeline callback at 5 ticks: starts the forward hop and restarts its clock, but only
        /// when there is no target and no lunge or hop is already running.
        /// </summary>
        private void StartMoveForward()
        {
            if (targetBall != null)
            {
                return;
            }

            if (State == KickStateValues.moveToTargetBall)
            {
                return;
            }

            if (State == KickStateValues.moveForward)
            {
                return;
            }


            State = KickStateValues.moveForward;
            forwardJumpTime = 0;
        }

        /// <summary>
        /// Speed follows the forwardJump curve sampled at elapsed/duration, scaled by size and
        /// forwardJumpSpeed. For example, duration 0.3 and elapsed 0.15 sample the curve at 0.5.
        /// State returns to none once elapsed reaches the duration.
        /// </summary>
        private void MoveForward()
        {
            Vector3 dir = _model.transform.forward.normalized * forwardJump.Evaluate(forwardJumpTime / forwardJumpDuration) * transform.localScale.x;
            _playerItem.ItemController.SetMovement(dir * forwardJumpSpeed);
            forwardJumpTime += TimeData.TickRate;
            if (forwardJumpTime >= forwardJumpDuration)
            {
                State = KickStateValues.none;
            }
        }

        /// <summary>
        /// If the target is a player who is invincible, or who is currently kicking this kicker,
        /// both players are pushed apart instead of aiming. Otherwise aim starts, once.
        /// </summary>
        private void StartKickingTargetedBall()
        {
            if(currentBallHit is PlayerItem playerToHit)
            {
                if (playerToHit.GetPlayerEffectManager().IsInvincible() || (_playerItem.IsGettingKicked() && _playerItem.gettingKickedBy == playerToHit.GetPlayerKick()))
                {
                    InterKick(this, playerToHit.GetPlayerKick(), true);
                    return;
                }
            }

            if (State == KickStateValues.aim)
            {
                return;
            }

            State = KickStateValues.aim;
            StartKickAim();
        }

        /// <summary>
        /// Begins the aim phase and requires an active locked body, else the kick ends. It fires
        /// the opening camera punch, shakes the body's model toward initialDir and sets its
        /// theoretical velocity to twice that direction. It then bounds aim to aimMaxAngle around
        /// initialDir and seeds the spring module.
        /// </summary>
        private void StartKickAim()
        {
            if (currentBallHit == null || !currentBallHit.gameObject.activeSelf)
            {
                ResetKick();
                return;
            }

            timeSinceStart = 0f;

            GameObject model = currentBallHit.model;
            Vector3 targetPos = currentBallHit.transform.position;
            initialDir = (targetPos - transform.position);
            initialDir.y = 0f;
            initialDir.Normalize();

            SingletonMB<ImpactManager>.Instance.Property_AddPunch.Fire(new AddPunchParams(initialDir, kickPunchStrengthInitial, kickPunchStrengthInitialDur));

            model.transform.DOPunchPosition(initialDir * shakeAmp, shakeDur, 15, 0.6f, false); // shaking model toward direction

            currentBallHit.ItemController.SetTheoreticalVelocity(initialDir * 2f);

            aimDir = new Vector2(initialDir.x, initialDir.z);

            aimMaxDir = aimDir.MMRotate(aimMaxAngle / 2);
            aimMinDir = aimDir.MMRotate(-aimMaxAngle / 2);

            // Stick input outside the arc between aimMinDir and aimMaxDir is replaced by whichever
            // bound is angularly nearer; with no input, the aim starts straight at the target.
            Vector2 inputDir = _movement;
            if (_movement != Vector2.zero)
            {
                float angleToMax = Vector2.SignedAngle(_movement, aimMaxDir);
                float angleToMin = Vector2.SignedAngle(_movement, aimMinDir);
                if (angleToMax < 0 || angleToMin > 0)
                {
                    if (Mathf.Abs(angleToMax) < Mathf.Abs(angleToMin))
                    {
                        inputDir = aimMaxDir;
                    }
                    else
                    {
                        inputDir = aimMinDir;
                    }
                }
            }
            else
            {
                inputDir = aimDir;
            }

            aimModule.BeginNewAim(inputDir, aimMaxDir, aimMinDir);
            canShootAfterAim = true;
        }

        /// <summary>
        /// Snaps the body's model back from its shake and fires the closing punch. It shoots only
        /// if aim ended normally, then starts cooldown and immunity through ResetKick and unlocks
        /// the body.
        /// </summary>
        private void StartShoot()
        {
            currentBallHit.model.transform.localPosition = Vector3.zero;

            SingletonMB<ImpactManager>.Instance.Property_AddPunch.Fire(new AddPunchParams(initialDir, kickPunchStrengthEnd, kickPunchStrengthEndDur));

            if (canShootAfterAim)
            {
                Shoot();
            }
            ResetKick();
            UpdateCurrentBallHit(null);
            State = KickStateValues.none;
        }

        /// <summary>
        /// Ends a kick: the player stands up unless dashing, stunned or in chaos. Cooldown restarts
        /// only for kicks that connected, and post-kick immunity starts in both cases.
        /// </summary>
        private void ResetKick(bool connected = true)
        {
            if (!_playerItem.IsState(PlayerState.Dash) && !_playerItem.IsState(PlayerState.Stun) && !_playerItem.IsState(PlayerState.Chaos))
            {
                _playerItem.GetPlayerStanding().StandUp(); // Only stand up if not following have state
            }
            // A kick that held nothing keeps the fail cooldown InitiateKick started.
            if (connected)
            {
                StartKickCoolDown(kickCooldownDuration);
            }
            StartImuneAfterKickCoroutine();
        }

        /// <summary>
        /// Launches the locked body. A ball carrying only neutral modifiers that can take more
        /// receives the kicker's modifiers. The new speed state comes from the priority of the
        /// recorded state plus the body's overcharge counter, then GetKicked applies aimDir. If the
        /// body is gone, Shoot falls back to Reset, which calls Shoot only for an active body, so
        /// no loop forms.
        /// </summary>
        private void Shoot()
        {
            if (currentBallHit == null || !currentBallHit.gameObject.activeSelf)
            {
                Reset();
                return;
            }

            if (currentBallHit is BallItem ballHit)
            {
                if (ballHit.BallModifierController.IsOnlyNeutral() && ballHit.BallModifierController.canTakeModifier)
                {
                    ballHit.BallModifierController.AddModifier(_playerItem.GetPlayerModifierManager().GetModifiersToAddToBall(), _playerItem);
                }
            }

            int priority = BallSpeedState.GetPriorityFromSpeedState(ballHitLastState);
            int overchargeCounter = currentBallHit.BallSpeedState.overchargeCounter;
            SpeedState thisKickSpeedState = _playerItem.BallSpeedState.GetThisKickSpeedStateFromPriority(priority, overchargeCounter);
            currentBallHit.BallSpeedState.SetSpeedState(thisKickSpeedState);
            currentBallHit.ItemController.GetKicked(_playerItem, aimDir.normalized);

            // The on-kick-player hook fires only if the kicked player is still active and enabled.
            if (currentBallHit is PlayerItem kickedPlayer)
            {
                if (kickedPlayer.isActiveAndEnabled)
                {
                    _playerItem.GetPlayerModifierManager().InvokeOnKickPlayer(kickedPlayer);
                }
            }

            _playerItem.GetPlayerModifierManager().InvokeAfterKick(currentBallHit);
            SingletonMB<LevelManagerServer>.Instance.Sender.KickShootEvent(_playerItem.transform.position);
        }

        /// <summary>
        /// Per-tick aim. If nobody holds the body any more, the shot is cancelled; if another
        /// kicker holds it, aim becomes a blend of both approach directions and the shot proceeds.
        /// Releasing kick or being kicked ends aim early. Otherwise the spring module steers aimDir
        /// from the stick, aim assist may bend it, and aim ends after aimTime.
        /// </summary>
        private void KickAim()
        {
            Vector3 ballPos = currentBallHit.transform.position;
            if (currentBallHit.gettingKickedBy == null)
            {
                canShootAfterAim = false;
                State = KickStateValues.shoot;
                Debug.Log("currentBallHit not getting kicked");
                return;
            }
            else if (currentBallHit.gettingKickedBy != this)
            {
                Vector3 otherKickerToBall = ballPos - currentBallHit.gettingKickedBy.transform.position;
                Vector3 playerBall = ballPos - transform.position;
                // Summing both kicker-to-body vectors points between the two approaches; with the
                // body at the origin and kickers at (-1,0) and (0,-1), the sum is (1,1).
                Vector3 aimRefiner = otherKickerToBall + playerBall;
                Vector2 aimRefiner2D = new Vector2(aimRefiner.x, aimRefiner.z);
                aimDir = aimRefiner2D.normalized;
                State = KickStateValues.shoot;
                Debug.Log("currentBallHit not getting kicked by me");
                return;
            }

            if (!_kickActionPressed || _playerItem.IsGettingKicked())
            {
                State = KickStateValues.shoot;
                return;
            }

            aimDir = aimModule.UpdateAim(_movement);

            if (_playerItem.Player.SetupData.aimAssist)
            {
                if (SingletonMB<GameType>.Instance.gameModeData.ComparePointSytem(PointSystem.C3))
                {
                    aimDir = currentBallHit.AimPrediction.SpherePredictDirectShot(aimDir, _playerItem.Player.Team);
                }
                else if (currentBallHit is PlayerItem && SingletonMB<GameType>.Instance.gameModeData.ComparePointSytem(PointSystem.C1) || !(currentBallHit is PlayerItem) && SingletonMB<GameType>.Instance.gameModeData.ComparePointSytem(PointSystem.C2))
                {
                    aimDir = currentBallHit.AimPrediction.SpherePredictDirectShot(aimDir, _playerItem.Player.Team);
                }
            }

            timeSinceStart += TimeData.TickRate;
            if (timeSinceStart >= aimTime)
            {
                State = KickStateValues.shoot;
            }
        }

        #endregion

        public bool IsKicking()
        {
            return _playerItem.IsState(PlayerState.Kick);
        }

        /*---------------------- CAN KICK AND COOL DOWN ---------------------*/
        private bool CanKick()
        {
            return CanKickCooldown() && (_playerItem.IsState(PlayerState.Move) || _playerItem.IsState(PlayerState.BallGrabbing));
        }

        /// <summary>
        /// True during the states whose routines set movement themselves: the forward hop, the
        /// lunge and the push-back.
        /// </summary>
        public bool CanMove()
        {
            return (State == KickStateValues.moveForward || State == KickStateValues.moveToTargetBall || State == KickStateValues.pushBack);
        }

        /// <summary>
        /// Starts a kick: applies the fail cooldown at once and then works out the direction. That
        /// step must come before the switch to Kick, because ComputeKickDirection tests for the
        /// Move state. Afterwards it resets impact detection, notifies modifiers, turns the player
        /// and starts the timeline.
        /// </summary>
        public void InitiateKick()
        {
            if (!CanKick())
            {
                return;
            }

            StartKickCoolDown(kickFailCooldownDuration);

            Vector2 kickDirection = ComputeKickDirection();
            _playerItem.StateManager.ChangeState(PlayerState.Kick);

            _playerItem.BallImpactDetection.ResetLastImpact();

            _playerItem.GetPlayerModifierManager().InvokeOnKick();

            _playerItem.GetPlayerOrientation().LookAtDirection(kickDirection);

            kickEvents.Start();
        }

        /// <summary>
        /// Timeline callback at 10 ticks; a null or destroyed body counts as nothing held, and the
        /// kick then ends without the connect cooldown.
        /// </summary>
        private void StartKickIfTarget()
        {
            if (!currentBallHit)
            {
                ResetKick(false);
                return;
            }
            StartKickingTargetedBall();
        }

        private void StartKickCoolDown(float duration)
        {
            // Stores an absolute deadline; at Time.time 12 with duration 0.4, kicks are refused
            // until after 12.4.
            kickCooldownTime = Time.time + duration;
        }

        private void StopKickCoolDown()
        {
            kickCooldownTime = 0;
        }

        private bool CanKickCooldown()
        {
            // Strictly greater, so a kick is still refused at exactly the deadline.
            return (Time.time - kickCooldownTime) > 0.0f;
        }

        private void StartImuneAfterKickCoroutine()
        {
            imuneAfterKickTime = Time.time + imuneAfterKickDuration;
        }

        private void StopImuneAfterKickCoroutine()
        {
            imuneAfterKickTime = 0;
        }

        public bool IsImuneAfterKick()
        {
            // Inclusive, so immunity still holds at exactly the deadline.
            return (imuneAfterKickTime - Time.time) >= 0;
        }

        /*------------------------------- TARGETING -------------------------------*/
        private Vector2 ComputeKickDirection()
        {
            if (_playerItem.IsState(PlayerState.Move))
            {
                Vector3 targetDirection3D = _model.transform.forward;
                return new Vector2(targetDirection3D.x, targetDirection3D.z).normalized;
            }
            else if (_movement == Vector2.zero) // BallGrabbing
            {
                Vector3 currentVelocity3D = _playerItem.ItemController.GetCurrentVelocity();
                return new Vector2(currentVelocity3D.x, currentVelocity3D.z).normalized;
            }
            else
            {
                return _movement.normalized;
            }
        }

        /// <summary>
        /// Knocks this player back along dir; it is skipped when invincible unless bypassShield is
        /// set. It resets any kick, returns to Move and uses the multiplier for the current count
        /// before raising it. The third consecutive push uses index 2 and the count stays at 2.
        /// Finally it restarts the timer that forgets the count.
        /// </summary>
        public void StartPushBack(Vector3 dir, PlayerKick otherKicker, bool bypassShield = false)
        {
            if (_playerItem.GetPlayerEffectManager().IsInvincible() && !bypassShield)
            {
                return;
            }

            // Reset runs first so any held body is shot or released before movement is taken over.
            Reset();
            _playerItem.StateManager.ChangeState(PlayerState.Move);
            float forceMultiplier = SingletonMB<GameType>.Instance.gamePhysicData.interKickMultiplicator[interKickCount];

            timeSincePushBackStart = 0f;
            _dirPushBack = dir;
            _forceMultiplierPushBack = forceMultiplier;
            _otherKickerPushBack = otherKicker;
            State = KickStateValues.pushBack;

            if (interKickCount < 2)
            {
                interKickCount++;
            }

            lastPlayerKicked = otherKicker;
            StartForgetInterKicKCount();
        }


        private void StopPushBack()
        {
            if (pushBackCoroutine != null)
            {
                StopCoroutine(pushBackCoroutine);
                pushBackCoroutine = null;
            }
        }

        private IEnumerator PushBack(Vector3 dir, float forceMultiplier, PlayerKick otherKicker)
        {
            float time = 0f;
            State = KickStateValues.pushBack;
            while (time < interKickDuration)
            {
                _playerItem.GetPlayerOrientation().LookAt(otherKicker.transform.position);
                _playerItem.ItemController.SetMovement(dir * forceMultiplier * interKickSpeed * interKickPushBack.Evaluate(time / interKickDuration));
                time += TimeData.TickRate;

                yield return null;
            }

            State = KickStateValues.none;
            pushBackCoroutine = null;
        }

        /// <summary>
        /// Applies push-back speed shaped by interKickPushBack over interKickDuration while facing
        /// the other kicker. Afterwards it leaves a tiny movement opposite dir, faces the other
        /// kicker once more and returns to none.
        /// </summary>
        private void PushBack()
        {
            State = KickStateValues.pushBack;
            if (timeSincePushBackStart < interKickDuration)
            {
                _playerItem.GetPlayerOrientation().LookAt(_otherKickerPushBack.transform.position);
                _playerItem.ItemController.SetMovement(_dirPushBack * _forceMultiplierPushBack * interKickSpeed * interKickPushBack.Evaluate(timeSincePushBackStart / interKickDuration));
                timeSincePushBackStart += TimeData.TickRate;
            }
            else
            {
                _playerItem.GetPlayerController().CurrentMovement = -_dirPushBack.normalized * 0.01f; // Drag player down. (prevent weird linger interpolation for floaty players)
                _playerItem.GetPlayerOrientation().LookAt(_otherKickerPushBack.transform.position);
                State = KickStateValues.none;
            }

        }

        /// <summary>
        /// Pushes both players apart along the line between them. Player1 moves away from player2
        /// and passes its own invincibility as bypassShield, so it is never skipped. Player2 moves
        /// away from player1 unless invincible. The midpoint is then reported.
        /// </summary>
        private static void InterKick(PlayerKick player1, PlayerKick player2, bool bypassShield = false)
        {
            Vector3 p1p2 = player2.transform.position - player1.transform.position;
            Vector3 p2p1 = -p1p2;
            bool p1Invincible = player1._playerItem.GetPlayerEffectManager().IsInvincible();
            player1.StartPushBack(p2p1.normalized, player2, p1Invincible);
            player2.StartPushBack(-p2p1.normalized, player1);
            Vector3 midPoint = player1.transform.position + p1p2 / 2f;
            SingletonMB<LevelManagerServer>.Instance.Sender.InterKickEvent(player1._playerItem.Id, midPoint);
        }

        /// <summary>
        /// Restarts the forget timer, so the count clears timeToForgetInterKickCount seconds after
        /// the latest push.
        /// </summary>
        public void StartForgetInterKicKCount()
        {
            if (forgetInterKickCountCoroutine != null)
            {
                StopCoroutine(forgetInterKickCountCoroutine);
            }

            forgetInterKickCountCoroutine = StartCoroutine(ForgetInterKickCount());
        }

        private IEnumerator ForgetInterKickCount()
        {
            yield return new WaitForSeconds(timeToForgetInterKickCount);
            interKickCount = 0;
            lastPlayerKicked = null;
            forgetInterKickCountCoroutine = null;
        }

        /// <summary>
        /// Leaving Kick for Move, Stun, BallGrabbing or Dash resets the kick; any other exit leaves
        /// it as it is.
        /// </summary>
        private void OnStateChange()
        {
            PlayerState newState = _playerItem.CurrentState();
            if (_playerItem.PreviousState() == PlayerState.Kick)
            {
                if (newState == PlayerState.Move || newState == PlayerState.Stun || newState == PlayerState.BallGrabbing || newState == PlayerState.Dash)
                {
                    Reset();
                }
            }
        }

        void OnDestroy()
        {
            _playerItem.StateManager.GetStateMachine().OnStateChange -= OnStateChange;
        }

        /// <summary>
        /// Packs the kick into a PlayerKickState: direction and hit hole only when a body is
        /// locked, target type 0 for none, 1 for a player and 2 for anything else, and id
        /// byte.MaxValue when there is no target.
        /// </summary>
        public PlayerKickState GetKickState()
        {
            PlayerKickState state = default(PlayerKickState);
            state.KickState = (byte)State;
            if(currentBallHit != null)
            {
                state.Direction = aimDir;
                state.HitHole = currentBallHit.AimPrediction.directHitHole;
            }

            state.TargetBallType = (byte) (targetBall == null ? 0 : targetBall is PlayerItem ? 1 : 2);
            state.TargetBallId = targetBall == null ? byte.MaxValue : targetBall.Id;

            return state;
        }
    }
}
