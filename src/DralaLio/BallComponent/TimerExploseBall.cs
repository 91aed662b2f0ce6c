/*
 * Countdown that blows up a ball or player in the BallExplode game mode. It messages clients when
 * the timer starts, when blinking begins and, for a ball, when it explodes. A ball subscribes to
 * the level's tick and starts counting when spawned. A player's timer starts once the player
 * crosses into the opposing half. An exploding ball scores for its team in PAGames mode and
 * despawns. An exploding player is killed if still alive. Whether it acts as a player depends on
 * playerItem being set through Init.
 */
using Lean.Pool;
using UnityEngine;

namespace DralaLio.BallComponent
{
    public class TimerExploseBall : MonoBehaviour, IPoolable
    {
        public float lifeSpan;
        public float blinkTime;
        public Team team;

        private LevelManagerServer levelManager;
        
        private float _timerExplosion;
        private float _timerBlink;
        private GameType gameType; 

        /// <summary>
        /// Set from the game mode each time the object is enabled. While it is false, spawning,
        /// ticking and StarTimer do nothing.
        /// </summary>
        public bool enable = false;

        private PlayerItem playerItem;
        public bool playerTimerStarted;
        public bool isPlayer;

        private BallItem ballItem;

        public void OnEnable()
        {
            playerTimerStarted = false;
            gameType = SingletonMB<GameType>.Instance;
            
            if (gameType.gameModeData == null)
                return;
            enable = SingletonMB<GameType>.Instance.gameModeData.multiplayerGameMode == MultiplayerGameMode.BallExplode;
        }

        public void Init(PlayerItem player)
        {
            playerItem = player;
        }

        public void OnSpawn()
        {
            if (!enable)
                return;
            levelManager = SingletonMB<LevelManagerServer>.Instance;
            // A player's timer is ticked by PlayerItem.Tick; only a ball's follows the level's tick.
            if(!isPlayer)
                levelManager.OnTick += Tick;
            if(!isPlayer)
                StarTimer();
        }

        public void OnDespawn()
        {
            if (!enable)
                return;
            // Also runs for players, which never subscribed. Removing a handler that was never
            // added has no effect.
            levelManager.OnTick -= Tick;
        }

        public void Tick()
        {
            if (!enable)
                return;
            
            if (!playerTimerStarted && isPlayer)
            {
                // A TeamB player must pass x < -0.3 and a TeamA player x > 0.3 before the
                // countdown starts. Players on other teams never start it.
                if(playerItem.Team == Team.TeamB && playerItem.gameObject.transform.position.x < -0.3f
                    || playerItem.Team == Team.TeamA && playerItem.gameObject.transform.position.x > 0.3f)
                { 
                    playerTimerStarted = true;
                    StarTimer();
                }
            }

            // A timer at zero means not started or already exploded, so the blink check below is
            // skipped as well.
            if (_timerExplosion <= 0)
                return;

            _timerExplosion -= TimeData.TickRate;
            if (_timerExplosion <= 0)
            {
                _timerExplosion = 0;
                // Only a ball sends the explosion message; a player's death goes out through the
                // kill event.
                if (playerItem == null)
                {
                    levelManager.Sender.TimerExploseBall_Explosion(GetBallItem().Id, transform.position);
                }
                    
                Explosion();
            }
                
            if (_timerBlink > 0)
            {
                _timerBlink -= TimeData.TickRate;
                if (_timerBlink <= 0)
                {
                    _timerBlink = 0;
                    if (playerItem == null)
                    {
                        levelManager.Sender.TimerExploseBall_Blink(GetBallItem().Id);
                        return ;
                    }
                    levelManager.Sender.TimerExploseBall_Blink(playerItem.Id);
                }
            }
        }

        [ContextMenu("StartTimer")]
        public void StarTimer()
        {
            if (!enable)
                return;

            _timerExplosion = lifeSpan;
            // The blink counter reaches zero blinkTime seconds before the explosion. Example:
            // lifeSpan 10 and blinkTime 3 give a blink at 7 s and the explosion at 10 s.
            _timerBlink = lifeSpan - blinkTime;

            if (playerItem == null)
            {
                levelManager.Sender.TimerExploseBall_Start(GetBallItem().Id);
                return ;
            }
            levelManager.Sender.TimerExploseBall_Start(playerItem.Id);
        }

        void Explosion()
        {
            if (playerItem == null)
            {

                // Points go to the team set on this component, worth the ball's value, and only in
                // PAGames mode. The OnPoint event fires in every mode.
                if (gameType.modeData.type == GamePreset.PAGames)
                {
                    levelManager.AddScoreToTeam(team, GetBallItem().value, null, true);

                }
                
                DralaLioEvent.Trigger(DralaLioEventTypes.OnPoint);
                GetBallItem().Despawn();
                return;
            }
            
            // Only a player still alive is killed.
            if(playerItem.Player.IsAlive)
            {
                SingletonMB<LevelManagerServer>.Instance.Sender.PlayerKillEvent(0, playerItem.transform.position);
                SingletonMB<LevelManagerServer>.Instance.ProcessPlayerKilled(playerItem, killReason.Explosion,null,true);
            }
            
        }

        private BallItem GetBallItem()
        {
            if (ballItem == null) ballItem = GetComponent<BallItem>();
            return ballItem;
        }
    }
}
