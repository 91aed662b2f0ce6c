/*
 * Football rule set built on the tennis rules. On start it fetches the football ball pool and the
 * level data. When rocketLeague is set, it records every player's start position and runs a loop
 * that waits for all balls to be gone. It then resets and respawns the players at those positions,
 * spawns a new ball at the level's ball spawn point, and turns movement back on. The remaining
 * hooks do nothing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using FMODUnity;
using DralaLio.Modifiers;

namespace DralaLio.SpecialRules
{
    [CreateAssetMenu(fileName = "FootSpecialRulesData", menuName = "DralaLio/Game/FootSpecialRules_Data")]
    public class FootSpecialRules : TennisSpecialRules
    {
        [EventRef]
        public string whistleSound = "";

        public bool rocketLeague;

        private BallPool pool;
        LevelData levelData;

        Dictionary<PlayerItem, Vector3> playersPos;

        public override void OnStart()
        {
            base.OnStart();
            pool = SingletonMB<PoolManager>.Instance.GetPoolFromType(PreSpawnBallType.Football);
#pragma warning disable CS0618 // Le type ou le membre est obsolète
            levelData = SingletonMB<LevelDataHolder>.Instance.GetLevelData();
            if (rocketLeague)
            {
                // Start positions are captured once, here, and reused for every respawn.
                // playersPos exists only when rocketLeague is set.
                playersPos = new Dictionary<PlayerItem, Vector3>();
                List<PlayerItem> players = levelManager.PlayersItem;
                for (int i = 0; i < players.Count; i++)
                {
                    if (!playersPos.ContainsKey(players[i]))
                    {
                        playersPos.Add(players[i], players[i].transform.position);
                    }
                }
                // ScriptableObjects cannot run coroutines, so the loop runs on the manager's
                // MonoBehaviour.
                specialRulesManager.StartSpecialCoroutine(waitForGoals());
            }
#pragma warning restore CS0618 // Le type ou le membre est obsolète
        }

        public override void OnSpawnCompleted()
        {
            
        }

        public override void OnTick()
        {

        }

        public override void OnEnd()
        {
            
        }

        public override void OnPlayerActivated()
        {
            
        }

        public void RespawnPlayers()
        {
            foreach (PlayerItem player in playersPos.Keys)
            {
                player.Reset(true);
                levelManager.SpawnPlayer(player, playersPos[player], true);
            }
        }

        public void RespawnBall()
        {
            pool.SpawnBall(levelData.ballSpawnPoint, Quaternion.identity, default);
        }

        IEnumerator waitForGoals()
        {
            while (!levelManager.IsGameOver())
            {
                // The loop is polled once per frame. Once no ball remains, the steps are spaced
                // 0.2 s apart, so movement returns 0.8 s after the last ball is gone.
                if (levelManager.Balls.Count <= 0)
                {
                    yield return new WaitForSeconds(0.2f);
                    RespawnPlayers();

                    yield return new WaitForSeconds(0.2f);
                    RespawnBall();

                    yield return new WaitForSeconds(0.2f);

                    yield return new WaitForSeconds(0.2f);

                    foreach (PlayerItem player in playersPos.Keys)
                    {
                        player.ActivateMovement();
                    }
                }
                yield return null;
            }
        }
    }
}
