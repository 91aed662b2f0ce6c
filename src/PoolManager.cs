/*
 * Keeps the game's ball pools and decides when and which balls enter the arena. Init starts
 * asynchronous loads of the pool prefabs, and each finished load becomes a child pool in pools;
 * spawning draws from availablePools. Each server Tick runs a countdown that, once StartGame has
 * enabled spawning and the ball cap leaves room, picks a pool by weight and starts a ball through
 * a spawn tube or a spawn point. The GameBegin event must arrive first, since it sets the
 * player-count preset and the level data the countdown reads. BallAdded and BallRemoved keep
 * ballsOnStage, specialBalls and the level manager's Balls dictionary in step.
 */
using DG.Tweening;
using UnityEngine;
using MoreMountains.Tools;
using System.Collections.Generic;
using System;
using MoreMountains.TopDownEngine;
using MoreMountains.Feedbacks;
using BrunoMikoski.AnimationSequencer;
using System.Linq;
using DralaLio.BallComponent;
using UnityEngine.SceneManagement;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using BallItem = DralaLio.BallComponent.BallItem;

public class PoolManager : SingletonMB<PoolManager>, MMEventListener<DralaLioEvent>
{
    /// <summary>
    /// Every pool instantiated so far, in the order their loads completed; GetPoolFromType and
    /// FindPoolFromPrefabName search this list, not availablePools.
    /// </summary>
    public List<BallPool> pools;

    /// <summary>
    /// Pools that the weighted spawner and the pre-spawned balls draw from; a pool type missing
    /// here is never chosen by SpawnRandomBallAtRandomPoint or SpawnPreSpawnedBall.
    /// </summary>
    public List<BallPool> availablePools;

    public BallPool goldenBallPool;
    /// <summary>
    /// Player count used to pick a preset: it is set from the level's players on GameBegin and
    /// lowered by one on each BallDestroy event.
    /// </summary>
    [SerializeField] private int totalPlayers;

    private float totalWeight;
    public LevelData levelData;

    /// <summary>
    /// Set once the countdown has elapsed and a spawn is owed; it stays set after a failed attempt,
    /// so the next tick retries.
    /// </summary>
    public bool canSpawnBall;
    /// <summary>
    /// Master switch for SpawnBallProcess, set only by StartGame when the mode uses pool presets
    /// and cleared by StopSpawn and StopAllCoroutine.
    /// </summary>
    bool activateSpawnBall = false;

    public List<BallItem> ballsOnStage;

    /// <summary>
    /// Balls spawned on request through RequestSpawnFromPool; they are left out of the count when
    /// the cap is checked, so they do not block regular spawns.
    /// </summary>
    public List<BallItem> specialBalls;

    /// <summary>
    /// Spawn tuning chosen by player count; it is unset until GameBegin and is read on every tick
    /// once spawning is active.
    /// </summary>
    PoolPresetData preset;

    LevelManagerServer levelManager;

    public void Init(LevelManagerServer levelManager)
    {
        this.levelManager = levelManager;
        // The loads finish asynchronously, so pools can still be empty right after Init returns.
        LoadPools();
    }

    public void Tick()
    {
        SpawnBallProcess();
    }
    
    public void BallAdded(BallItem ballItem)
    {
        ballsOnStage.Add(ballItem);

        // Indexer assignment, so a ball whose Id is already in the dictionary replaces the earlier
        // entry instead of throwing.
        levelManager.Balls[ballItem.Id] = ballItem;
    }

    public void BallRemoved(BallItem ballItem)
    {
        ballsOnStage.Remove(ballItem);
        if (specialBalls.Count > 0)
        {
            if (specialBalls.Contains(ballItem))
            {
                specialBalls.Remove(ballItem);
            }
        }
        levelManager.Balls.Remove(ballItem.Id);

        if (ballItem.pool != null)
        {
            // Hands the Id back to the generator for that pool type; a ball with no pool has
            // nothing to hand back.
            BallIdGenerator.RemoveBallId(ballItem.pool.type, ballItem.Id);
        }

        DralaLioEvent.Trigger(DralaLioEventTypes.BALLREMOVED);
    }

    /// <summary>
    /// Seconds left before canSpawnBall is set again; zero means no countdown is running and a new
    /// delay will be chosen.
    /// </summary>
    float spawnBallDelay;

    void SpawnBallProcess()
    {
        if (!activateSpawnBall) return;
        
        // Special balls are taken out of the count: with maxBallCount 10, 11 balls of which 2 are
        // special count as 9, so spawning continues.
        if (levelManager.Balls.Count - specialBalls.Count >= preset.maxBallCount) return;
        
        if (canSpawnBall)
        {
            if (SingletonMB<BallSpawnPointManager>.Instance.GetAvailableSpawnPoint().Count > 0 )
                canSpawnBall = !SpawnRandomBallAtRandomPoint();
        }
        else if (spawnBallDelay <= 0)
        {
            // A new delay is picked only after a spawn has cleared canSpawnBall and the previous
            // countdown has reached zero; a stage at or above the target count waits the longer
            // maxDelayBetweenSpawn.
            if (levelManager.Balls.Count >= preset.targetedBallCount)
            {
                spawnBallDelay = preset.maxDelayBetweenSpawn;
            }
            else
            {
                spawnBallDelay = preset.delayBetweenSpawn;
            }
        }

        if (spawnBallDelay > 0)
        {
            // Below minBallCount the wait is cut to minDelayBetweenSpawn, and this is checked
            // every tick, so losing balls partway through also shortens the remaining wait.
            if (levelManager.Balls.Count < preset.minBallCount)
            {
                if (spawnBallDelay > preset.minDelayBetweenSpawn)
                    spawnBallDelay = preset.minDelayBetweenSpawn;
            }

            // Example: a 1 second delay with a 0.25 tick rate goes 0.75, 0.5, 0.25, 0, so
            // canSpawnBall turns true on the fourth tick.
            spawnBallDelay -= TimeData.TickRate;
            if (spawnBallDelay <= 0)
            {
                spawnBallDelay = 0;
                canSpawnBall = true;
            }
        }
    }

    void SpawnPreSpawnedBall()
    {
        // Random markers take a uniformly chosen available pool and typed markers take the first
        // available pool of their type; a type with no available pool spawns nothing.
        PreSpawnedBall[] preSpawnedBalls = GameObject.FindObjectsOfType<PreSpawnedBall>();

        for (int i = 0; i < preSpawnedBalls.Length; i++)
        {
            if (preSpawnedBalls[i].isRandomBall)
            {
                int random = UnityEngine.Random.Range(0, availablePools.Count);
                availablePools[random].SpawnBall(preSpawnedBalls[i].transform.position, Quaternion.identity, Vector3.zero, null, true);
            }
            else
            {
                for (int j = 0; j < availablePools.Count; j++)
                {
                    if (availablePools[j].type == preSpawnedBalls[i].type)
                    {
                        availablePools[j].SpawnBall(preSpawnedBalls[i].transform.position, Quaternion.identity, Vector3.zero, null, true);
                        break;
                    }
                }
            }
        }
    }

    public int SpikeBallOnStage()
    {
        int count = 0;
        for (int i = 0;i < ballsOnStage.Count; i++)
        {
            if (ballsOnStage[i].pool.type == PreSpawnBallType.SpikeBall)
            {
                count++;
            }
        }
        return count;
    }

    [ContextMenu("spawn")]
    public bool SpawnRandomBallAtRandomPoint()
    {
        
        // Forces a spike ball when the slots left under maxBallCount are no more than the spikes
        // still needed to reach minSpikeBallOnField. Example: a cap of 10 with 8 balls on stage
        // leaves 2 slots; a minimum of 3 with 1 spike out needs 2, so a spike is sent through a
        // random tube.
        if(availablePools.Contains(GetPoolFromType(PreSpawnBallType.SpikeBall)) && preset.maxBallCount - ballsOnStage.Count <= (levelData.minSpikeBallOnField - SpikeBallOnStage()))
        {
            BallSpawner ballspawner = SingletonMB<BallSpawnPointManager>.Instance.GetRandomTube();

            if (ballspawner != null)
            {
                ballspawner.StartBallSpawn(GetPoolFromType(PreSpawnBallType.SpikeBall));
                return true;
            }
            else
            {
                return false;
            }
        }

        // Weighted pick: a random point in [0, total weight] is walked through the running sum of
        // weights, and the first pool whose sum reaches it wins. With weights 1 and 3 and a point
        // of 2.5, the sums are 1 then 4, so the second pool is chosen; a total of 0 picks the
        // first pool.
        totalWeight = 0;
        for (int i = 0; i < availablePools.Count; i++)
        {
            totalWeight += availablePools[i].weight;
        }

        float randomPoint = UnityEngine.Random.Range(0, totalWeight);
        float cumulativeProbability = 0;

        for (int i = 0; i < availablePools.Count; i++)
        {
            cumulativeProbability += availablePools[i].weight;
            if (cumulativeProbability >= randomPoint)
            {
                if (levelData.shouldUseTube)
                {
                    BallSpawner ballSpawner = null;
                    // Tennis balls use a tube chosen for the team whose turn it is to serve;
                    // calling GetNextTeamToServe advances that turn even when no tube comes back.
                    if (availablePools[i] is TennisBallPool)
                    {
                        ballSpawner = SingletonMB<BallSpawnPointManager>.Instance.GetRandomTubeForTeam(((TennisBallPool)availablePools[i]).GetNextTeamToServe());
                    }
                    else
                    {
                        ballSpawner = SingletonMB<BallSpawnPointManager>.Instance.GetRandomTube();
                    }
                    if (ballSpawner != null)
                    {
                        // Once maxSpikeBallOnField spikes are out, a draw of the spike pool is
                        // replaced by the pool of type None.
                        if (availablePools[i].type != PreSpawnBallType.SpikeBall)
                        {
                            ballSpawner.StartBallSpawn(availablePools[i]);
                        }
                        else
                        {
                            if (availablePools[i].type == PreSpawnBallType.SpikeBall && SpikeBallOnStage() < levelData.maxSpikeBallOnField)
                            {
                                ballSpawner.StartBallSpawn(availablePools[i]);
                            }
                            else
                            {
                                ballSpawner.StartBallSpawn(GetPoolFromType(PreSpawnBallType.None));
                            }
                        }
                        // True means a spawn was started, which clears canSpawnBall in
                        // SpawnBallProcess; false leaves it set for a retry.
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    BallSpawnPoint spawnPoint = SingletonMB<BallSpawnPointManager>.Instance.GetRandomSpawnPoint();
                    if (spawnPoint != null)
                    {
                        availablePools[i].SpawnBall(spawnPoint.transform.position, Quaternion.identity, Vector3.zero, null, true);
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Spawns the given type through a random tube and records the ball as special; nothing happens
    /// if there is no tube or no pool of that type.
    /// </summary>
    public void RequestSpawnFromPool(PreSpawnBallType type)
    {
        BallPool pool = GetPoolFromType(type);
        BallSpawner ballSpawner = SingletonMB<BallSpawnPointManager>.Instance.GetRandomTube();
        if (ballSpawner != null && pool != null)
        {
            BallItem ballItem = ballSpawner.StartBallSpawn(pool);
            if (ballItem != null)
            {
                specialBalls.Add(ballItem);
            }
        }
    }

    /// <summary>
    /// Searches all loaded pools, available or not, and returns the first one of the type, or null.
    /// </summary>
    public BallPool GetPoolFromType(PreSpawnBallType type)
    {
        for (int i = 0; i < pools.Count; i++)
        {
            if (pools[i].type == type)
            {
                return pools[i];
            }
        }
        return null;
    }

    public void InitialisePools()
    {
        for (int i = 0; i < SingletonMB<GameType>.Instance.gameGeneralData.pools.Length; i++)
        {
            BallPool newBallPool = Instantiate(SingletonMB<GameType>.Instance.gameGeneralData.pools[i].GetComponent<BallPool>(), transform);
            pools.Add(newBallPool);
        }
    }

    public void LoadPools()
    {
        for (int i = 0; i < SingletonMB<GameType>.Instance.gameGeneralData.ballPools.Length; i++)
        {
            SingletonMB<GameType>.Instance.gameGeneralData.ballPools[i].LoadAssetAsync().Completed += OnAddressableLoaded;
        }
    }

    public void OnAddressableLoaded(AsyncOperationHandle<GameObject> handle)
    {
        if (handle.Status == AsyncOperationStatus.Succeeded)
        {
            // Only a successful load yields a pool; a failed handle is ignored, so GetPoolFromType
            // later returns null for that type.
            BallPool newBallPool = Instantiate(handle.Result.GetComponent<BallPool>(), transform);
            pools.Add(newBallPool);
            newBallPool.LoadAssets();
        }
    }

    public BallPool FindPoolFromPrefabName(string name)
    {
        for (int i = 0; i < pools.Count; i++)
        {
            if (pools[i].Prefab.name == name)
            {
                return pools[i];
            }
        }
        return null;
    }

    public void DespawnAll()
    {
        for (int i = 0; i < pools.Count; i++)
        {
            pools[i].DespawnAll();
        }
    }

    /// <summary>
    /// Halts the spawn countdown only; unlike StopSpawn, it leaves every ball in place.
    /// </summary>
    public void StopAllCoroutine()
    {
        activateSpawnBall = false;
        spawnBallDelay = 0;
    }

    public void StopSpawn()
    {
        activateSpawnBall = false;
        spawnBallDelay = 0;
        DespawnAll();
    }

    public void StartGame()
    {
        SpawnPreSpawnedBall();
        // Pre-spawned scene balls appear in every mode, but timed spawning runs only when the mode
        // uses pool presets.
        if (SingletonMB<GameType>.Instance.gameModeData.usePoolPresets)
        {
            activateSpawnBall = true;
        }
    }

    public void OnMMEvent(DralaLioEvent dralaLioEvent)
    {
        switch (dralaLioEvent.EventType)
        {
            // A StartGame event and EndOfRound both stop spawning and despawn every pool.
            case DralaLioEventTypes.StartGame:
                StopSpawn();
                break;
            case DralaLioEventTypes.PlayerRespawnStart:
                break;
            case DralaLioEventTypes.PlayerRespawnEnd:
                break;
            case DralaLioEventTypes.BallDestroy:
                // Example: going from 4 players to 3 moves the preset from index 2 to index 1;
                // once only one player is left, the preset is kept.
                totalPlayers--;
                if (totalPlayers > 1)
                {
                    if (SingletonMB<GameType>.Instance.modeData.usePoolPresets)
                        preset = SingletonMB<GameType>.Instance.modeData.poolPresets[totalPlayers - 2];
                }
                break;
            
            case DralaLioEventTypes.BallSpawn:
                break;
            case DralaLioEventTypes.EndOfRound:
                StopSpawn();
                break;
            case DralaLioEventTypes.GameBegin:
                // The preset index is the player count minus 2, and fewer than 2 players use index
                // 0, so 2 players use index 0 and 4 use index 2.
                totalPlayers = levelManager.PlayersItem.Count;
                if (SingletonMB<GameType>.Instance.gameModeData.usePoolPresets)
                {
                    if (totalPlayers < 2)
                    {
                        preset = SingletonMB<GameType>.Instance.modeData.poolPresets[0];
                    }
                    else
                    {
                        preset = SingletonMB<GameType>.Instance.modeData.poolPresets[totalPlayers - 2];
                    }
                }
                levelData = SingletonMB<LevelDataHolder>.Instance.GetLevelData();
                break;
            default:
                break;
        }
        
    }

    protected void OnEnable()
    {
        this.MMEventStartListening<DralaLioEvent>();
    }

    protected void OnDisable()
    {
        this.MMEventStopListening<DralaLioEvent>();
        // Releases the addressable references that LoadPools loaded.
        for (int i = 0; i < SingletonMB<GameType>.Instance.gameGeneralData.ballPools.Length; i++)
        {
            SingletonMB<GameType>.Instance.gameGeneralData.ballPools[i].ReleaseAsset();
        }
    }
}
