/*
 * Ghost elimination mode. After spawn, the ghost is created at the ball spawn point. At start, it
 * targets a random alive player, the counted players are tallied, and the first strike timer
 * begins. OnTick runs two countdowns. The strike timer marks the current holder and starts a short
 * death delay. The death then kills that holder and records the finish order. The game ends when
 * one player remains; otherwise the ghost restarts from the body toward the nearest alive player
 * and a new timer begins. canGiveHotPotato and nextStrike block hand-offs between a strike and its
 * death.
 */
using DralaLio.BallComponent;
using DralaLio.Props;
using System.Collections.Generic;
using UnityEngine;
using DralaLio.Modifiers;

namespace DralaLio.SpecialRules
{
    [CreateAssetMenu(fileName = "HotPotatoSpecialRulesData", menuName = "DralaLio/Game/HotPotatoSpecialRules_Data")]
    public class HotPotatoSpecialRules : SpecialRulesData
    {
        /// <summary>
        /// Players in elimination order. Each player's Stats.goal is set to their index here, so
        /// the first one out scores 0.
        /// </summary>
        public List<PlayerItem> killFeed = new List<PlayerItem>();

        [System.Serializable]
        public class delays
        {
            public List<float> delay;
        }

        /// <summary>
        /// The outer index is the starting player count minus two, and the inner index is the
        /// strike number. A four-player match reads row 2, entries 0 to 2. Each row needs one entry
        /// fewer than its player count.
        /// </summary>
        public List<delays> delayBetweenKill = new List<delays>();

        public ModifierData hotPotatoModifier;
        public ModifierData hotPotatoPlayerModifier;
        PlayerItem nextStrike;

        public PlayerItem currentHolder;

        LevelData levelData;

        JinxGhostServer _ghost;

        int playersCountOnStart = 0;

        int delayIndex = 0;

        bool canGiveHotPotato = false;

        float _delayBetweenKills;
        float _delayDeath;

        /// <summary>
        /// Reset must run first, since the asset keeps its values from the last match. Replacement
        /// bots, and players without a body (left out of a tie breaker), are not counted in
        /// playersCountOnStart.
        /// </summary>
        public override void OnStart()
        {

            Reset();

            PlayerItem firstPlayer = GetRandomAlivePlayer();

            _ghost.StartSpawnAnimation(firstPlayer, true);

            levelManager.Sender.HotPotato_ShowGhost(firstPlayer.Id);

            playersCountOnStart = levelManager.Players.Count;

            foreach (PlayerMatch player in levelManager.Players.Values)
            {
                if (player.isReplacementBot || player.PlayerItem == null)
                {
                    playersCountOnStart--;
                }
            }
            delayIndex = 0;
            StartNewStrikeTimer();
        }

        void Reset()
        {
            canGiveHotPotato = true;
            delayIndex = 0;
            playersCountOnStart = 0;
            killFeed = new List<PlayerItem>();
        }

        public override void OnTick()
        {
            if (_delayBetweenKills > 0)
            {
                _delayBetweenKills -= TimeData.TickRate;
                if (_delayBetweenKills <= 0)
                {
                    _delayBetweenKills = 0;
                    StrikeAndDelayDeath();
                }

            }
            // This check runs after the strike block, so a death delay set by a strike on this
            // tick already loses this tick's step.
            if (_delayDeath > 0)
            {
                _delayDeath -= TimeData.TickRate;
                if (_delayDeath <= 0)
                {
                    _delayDeath = 0;
                    DelayedDeath();
                }
            }
        }

        public override void OnPlayerActivated()
        {
            
        }

        public override void OnTimeOut()
        {
            
        }

        public override void OnTimeOutExtraTime()
        {
            
        }

        public override void OnEnd()
        {
            
        }

        public override void OnSpawnCompleted()
        {
#pragma warning disable CS0618 // Le type ou le membre est obsolète
            levelData = SingletonMB<LevelDataHolder>.Instance.GetLevelData();
            // The ghost spawns at the level's ball spawn point and receives this rule asset.
            _ghost = JinxGhostServer.Spawn(SingletonMB<GameDataLoader>.Instance.jinxServer.GetComponent<JinxGhostServer>(), levelData.ballSpawnPoint, Quaternion.identity, this);
#pragma warning restore CS0618 // Le type ou le membre est obsolète
        }

        void StartNewStrikeTimer()
        {
            // This needs at least two counted players, or the row index is negative. delayIndex
            // advances after the read, so it equals the number of timers started.
            _delayBetweenKills = delayBetweenKill[playersCountOnStart - 2].delay[delayIndex];

            levelManager.Sender.HotPotato_StartNewStrikeTimer(_delayBetweenKills);
            delayIndex++;
        }

        void StrikeAndDelayDeath()
        {
            PlayerItem currentHot = GetHotPotato();
            // Recording nextStrike and clearing canGiveHotPotato freeze the holder. SetHotPotato
            // refuses hand-offs until DelayedDeath clears both.
            nextStrike = currentHot;

            levelManager.Sender.HotPotato_StrikeAndDelayDeath(currentHot.Id);

            canGiveHotPotato = false;
            _delayDeath = 0.2f;//čas na animáciu
        }

        void DelayedDeath()
        {
            PlayerItem currentHot = GetHotPotato();
            currentHolder = null;
            levelManager.ProcessPlayerKilled(currentHot, killReason.Ghost, null, true);

            AchivementsManager manager = SingletonMB<AchivementsManager>.Instance;
            if (manager != null)
            {
                manager.IncrementPlayerKilledByGhost();
            }

            // goal stores the finish order. With four players, the eliminated get 0, 1 and 2, and
            // the survivor gets 3 below.
            currentHot.Stats.goal = killFeed.Count;
            killFeed.Add(currentHot);

            nextStrike = null;
            // Here delayIndex equals the deaths so far. With four players the check gives 2, then
            // 1, then 0 on the third death, which ends the game.
            if (playersCountOnStart - (delayIndex + 1) <= 0)
            {
                ((PlayerMatch)levelManager.GetLastPlayerWithLives()).PlayerStats.goal = killFeed.Count;
                levelManager.GameEnd();
                return;
            }

            canGiveHotPotato = true;
            Vector3 lastJinxPos = currentHot.transform.position;
            StartGhostChaseFrom(lastJinxPos);
            StartNewStrikeTimer();
        }

        public void StartGhostChaseFrom(Vector3 lastJinxPos)
        {
            _ghost.transform.position = lastJinxPos;

            // select closest player then begin chase
            PlayerItem newPlayer = GetClosestPlayer(lastJinxPos);
            _ghost.StartSpawnAnimation(newPlayer, false);
            levelManager.Sender.HotPotato_ShowGhost(newPlayer.Id);
        }

        PlayerItem GetClosestPlayer(Vector3 previousPos)
        {
            List<PlayerItem> players = levelManager.GetAlivePlayers();
            // At least one player must be alive. Squared distances keep the order without a square
            // root, and ties keep the earlier player in the list.
            PlayerItem closestPLayer = players[0];
            float closestDist = (closestPLayer.transform.position - previousPos).sqrMagnitude;
            foreach (var player in players)
            {
                float dist = (player.transform.position - previousPos).sqrMagnitude;
                if (dist < closestDist)
                {
                    closestDist = dist;
                    closestPLayer = player;
                }
            }
            return closestPLayer;
        }

        void HandleToClosestPlayer(Vector3 previousPos)
        {
            PlayerItem player = GetClosestPlayer(previousPos);

            levelManager.Sender.HotPotato_HandleToClosestPlayer(previousPos, player.Id);

            SetHotPotato(player);
        }

        void AssignRandomHotPotato()
        {
            SetHotPotato(GetRandomAlivePlayer());
        }

        public PlayerItem GetRandomAlivePlayer()
        {

            List<PlayerItem> alivePlayers = levelManager.GetAlivePlayers();

            // The integer Random.Range excludes its upper bound, so every alive index can be
            // picked. An empty list fails here.
            int index = Random.Range(0, alivePlayers.Count);
            return alivePlayers[index];

        }

        public void SetHotPotato(PlayerItem player, bool fromGhost = false)
        {
            if (!canGiveHotPotato || nextStrike != null)
            {
                return;
            }
            if (fromGhost)
            {
                levelManager.Sender.HotPotato_HideGhost();
            }


            // The modifier pair is stripped from every other alive holder and each removal is sent
            // to clients, so the target is the only alive player left with it.
            List<PlayerItem> players = levelManager.GetAlivePlayers();
            for (int i = 0; i < players.Count; i++)
            {
                PlayerItem p = players[i];
                if (p.Id != player.Id && p.GetPlayerModifierManager().currentBallModifiers.Contains(hotPotatoModifier))
                {
                    p.GetPlayerModifierManager().RemoveModifier(hotPotatoModifier);
                    p.GetPlayerModifierManager().RemoveModifier(hotPotatoPlayerModifier);

                    levelManager.Sender.HotPotato_RemoveModifier(p.Id);
                }
            }
            // Every BallModifierController in the scene returns to neutral on each hand-off.
            BallModifierController[] controllers = FindObjectsOfType(typeof(BallModifierController)) as BallModifierController[];
            for (int i = 0; i < controllers.Length; i++)
            {
                controllers[i].SetBackToNeutral();
            }
            currentHolder = player;
            player.GetPlayerModifierManager().AddModifier(hotPotatoModifier);
            player.GetPlayerModifierManager().AddModifier(hotPotatoPlayerModifier);

            levelManager.Sender.HotPotato_AddModifier(player.Id);
        }

        public PlayerItem GetHotPotato()
        {
            // Returns the first alive player in PlayersItem order who carries the hot potato
            // modifier, or null when nobody does.
            for (int i = 0; i < levelManager.PlayersItem.Count; i++)
            {
                PlayerItem playerItem = levelManager.PlayersItem[i];
                if (playerItem.GetPlayerModifierManager().currentBallModifiers.Contains(hotPotatoModifier) && playerItem.Player.IsAlive)
                {
                    return playerItem;
                }
            }
            return null;
        }
    }
}
