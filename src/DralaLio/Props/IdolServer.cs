/*
 * Server-side idol that scores for whoever carries it. Tick is called externally and acts on the
 * current state. While Picked, it counts down timeBetweenPoint in TickRate steps and gives the
 * holder a point each interval once the rules have launched. While Dropped, it counts down
 * timeToPickUp, then slides the idol back to its original position and returns to Idle. Picking
 * the idol up sets the carrier's speed to a configured value, and dropping it restores walk speed.
 * DralaLio events toggle scoring on and off.
 */
using System.Collections;
using UnityEngine;
using MoreMountains.Tools;

namespace DralaLio.Props
{
    public class IdolServer : PickableObject, MMEventListener<DralaLioEvent>
    {
        public enum IdolState
        {
            Idle,
            Picked,
            Dropped
        }
        
        /// <summary>
        /// Set by RulesLaunched and cleared by GameEnded; while false the point countdown still
        /// runs but no score is given.
        /// </summary>
        private bool isEnabled;
        
        [SerializeField] private float fillSpeed;
        /// <summary>
        /// timeBetweenPoint is the configured interval; _timeBetweenPoint is the running countdown.
        /// </summary>
        [SerializeField] private float timeBetweenPoint;
        [SerializeField] private float _timeBetweenPoint = 0f;

        /// <summary>
        /// Movement speed forced on the carrier while it holds the idol.
        /// </summary>
        private float playerSpeedWhenPicked;

        /// <summary>
        /// timeToPickUp is the configured wait after a drop; _timeToPickUp is the running
        /// countdown.
        /// </summary>
        private float timeToPickUp;
        private float _timeToPickUp;

        public float timeToPauseSpeedBoost;

        /// <summary>
        /// Non-null while the idol slides home, which stops a second return from starting.
        /// </summary>
        private Coroutine goToSpawnCoroutine = null;
        private Coroutine pauseSpeedBoostCoroutine = null;

        private IdolState state = IdolState.Idle;

        //spawn never happens on client
        public static IdolServer Spawn(IdolServer Prefab, Vector3 position, Quaternion rotation)
        {
            IdolServer idolServer = Instantiate(Prefab, position, rotation);
            idolServer.SetId(PickabaleIdGenerator.GetId(PickabaleType.Idol));
            return idolServer;
        }

        /// <summary>
        /// Stores the configuration and sets the state to Idle; the countdowns are loaded later, in
        /// SetHolder and ResetHolder.
        /// </summary>
        public void SetUp(float timeBetweenPoint, float playerSpeed, float idolSpeed, float timeToPickUp)
        {
            this.timeBetweenPoint = timeBetweenPoint;
            this.playerSpeedWhenPicked = playerSpeed;
            this.moveSpeed = idolSpeed;
            this.timeToPickUp = timeToPickUp;

            this.state = IdolState.Idle;
        }

        public void StartPauseSpeedBoostCoroutine()
        {
            // Restarting replaces a running pause, so the slowdown lasts timeToPauseSpeedBoost
            // from the latest call.
            if (pauseSpeedBoostCoroutine != null) StopCoroutine(pauseSpeedBoostCoroutine);
            pauseSpeedBoostCoroutine = StartCoroutine(SpeedBoostCoroutine());
        }

        /// <summary>
        /// Needs a current holder when it starts. ResetHolder stops this coroutine, so a player who
        /// has dropped the idol is not set back to carry speed.
        /// </summary>
        public IEnumerator SpeedBoostCoroutine()
        {
            var player = currentHolder.GetPlayerMovement();
            player.MovementSpeed = player.WalkSpeed;
            yield return new WaitForSeconds(timeToPauseSpeedBoost);
            player.MovementSpeed = playerSpeedWhenPicked;
        }
        
        
        

        public override void SetHolder(PlayerItem player)
        {
            // The base call sets currentHolder before the broadcast reads its Id, and reloading
            // the countdown makes the first point wait a full interval.
            base.SetHolder(player);

            player.GetPlayerMovement().MovementSpeed = playerSpeedWhenPicked;

            _timeBetweenPoint = this.timeBetweenPoint;
            this.state = IdolState.Picked;

            SingletonMB<LevelManagerServer>.Instance.Sender.Idol_Picked_Up(currentHolder.Id);
        }

        public override void ResetHolder()
        {
            // The speed pause is stopped before the holder is cleared so it cannot overwrite the
            // walk speed restored below.
            if (pauseSpeedBoostCoroutine != null) StopCoroutine(pauseSpeedBoostCoroutine);
            
            if (currentHolder != null)
            {
              
                SingletonMB<LevelManagerServer>.Instance.Sender.Idol_Droped(currentHolder.Id);
                var player = currentHolder.GetPlayerMovement();
                player.MovementSpeed = player.WalkSpeed;
            }
        
            base.ResetHolder();

            // Each drop restarts the full pick-up wait and moves the state machine to Dropped.
            _timeToPickUp = timeToPickUp;
            state = IdolState.Dropped;
        }

        public override void Tick()
        {
            switch(state)
            {
                case IdolState.Idle:
                    //wait
                break;

                case IdolState.Picked:
                    GivePoint();
                break;

                case IdolState.Dropped:
                    WaitForPickUp();
                break;
            }
        }

        public IdolState GetIdolState()
        {
            return this.state;
        }

        private void GivePoint()
        {
            if (currentHolder == null)
            {
                return;
            }

            // The tick that finds the countdown at or below zero awards a point and reloads
            // instead of decrementing. Example: interval 0.5 and TickRate 0.25 count 0.5, 0.25, 0,
            // and the third tick scores, so each point takes three ticks.
            if (_timeBetweenPoint <= 0)
            {
                _timeBetweenPoint = timeBetweenPoint;

                if (isEnabled)
                {
                    currentHolder.PlayerAddScore(1);
                
                    AchivementsManager achivementsManager = SingletonMB<AchivementsManager>.Instance;
                    if (achivementsManager != null)
                    {
                        achivementsManager.IncrementIdolScoredPoint();
                    } 
                }
            }
            else
            {
                _timeBetweenPoint -= TimeData.TickRate;
            }
        }

        private void WaitForPickUp()
        {
            // The countdown stops while someone holds the idol.
            if (isPicked) return;

            if (_timeToPickUp > 0)
            {
                _timeToPickUp -= TimeData.TickRate;
            }
            else
            {
                // This runs on every Dropped tick after the timeout, but the guard in
                // StartGoToSpawnPosCoroutine keeps to one return at a time.
                StartGoToSpawnPosCoroutine();
            }
        }

        [ContextMenu("GoToSpawnPos")]
        public void StartGoToSpawnPosCoroutine()
        {
            if (goToSpawnCoroutine == null) goToSpawnCoroutine = StartCoroutine(GoToSpawnPos());
        }

      
        public void SetOriginalePos()
        {
            this.transform.position = originalPos;
        }

        IEnumerator GoToSpawnPos()
        {
            // ResetHolder unparents a carried idol before it moves. It also resets the state to
            // Dropped and reloads the pick-up countdown while the idol slides home.
            ResetHolder();
            
            canBePicked = false;
            var dir = (originalPos - this.transform.position).normalized;
            // Moves moveSpeed units per frame, not scaled by deltaTime, along a direction fixed at
            // the start. It stops once within 0.5 units without snapping exactly onto originalPos.
            while(Vector3.Distance(this.transform.position, originalPos) > .5f)
            {
                this.transform.position += dir * moveSpeed;
                yield return null;
            }
            
            canBePicked = true;
            goToSpawnCoroutine = null;
            this.state = IdolState.Idle;
        }

        public void OnMMEvent(DralaLioEvent dralaLioEvent)
        {
            switch(dralaLioEvent.EventType)
            {
                // Other event types leave isEnabled unchanged.
                case DralaLioEventTypes.RulesLaunched:
                    isEnabled = true;
                    break;

                case DralaLioEventTypes.GameEnded:
                    isEnabled = false;
                    break;
            }
            
        }
        
        
        protected void OnEnable()
        {
            // Events are received only while the component is enabled.
            this.MMEventStartListening();
        }

        protected void OnDisable()
        {
            this.MMEventStopListening();
        }
    }
}
