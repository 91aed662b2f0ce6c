/*
 * Keeps a pool of ball objects on top of LeanGameObjectPool and loads the pool's prefab from an
 * Addressables reference when asked. Spawn gives each ball a back-reference to this pool, and
 * SpawnBall also gives it an id from BallIdGenerator. On every NewMatch event the pool shrinks all
 * of its balls and checks whether its prefab's name is in the mode's list of available balls. It
 * then adds itself to, or removes itself from, the parent PoolManager's availablePools. OnEnable
 * subscribes to events and to the level manager's tick, and OnDisable undoes both and releases the
 * loaded asset.
 */
using System.Collections;
using System.Collections.Generic;
using Lean.Pool;
using MoreMountains.Tools;
using DralaLio.BallComponent;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

public class BallPool : LeanGameObjectPool, MMEventListener<DralaLioEvent>
{
    public bool isAvailableInGameMode;
    public PreSpawnBallType type;
    public bool canBeRandomlySpawn;
    public SpeedState speedStateOnSpawn;

    public bool spawnWithAngle;

    [SerializeField] private AssetReferenceGameObject ballPrefabAssetReference;
    
    public float weight;

    private void Tick()
    {
        TickUpdate(TimeData.TickRate);
    }

    public void LoadAssets()
    {
        // A load starts only while no prefab is set. The result arrives later through
        // OnAddressableLoaded, so a spawn made before then finds no prefab.
        if (Prefab == null)
            ballPrefabAssetReference.LoadAssetAsync().Completed += OnAddressableLoaded;
        else
            return;
    }
    
    public void OnAddressableLoaded(AsyncOperationHandle<GameObject> handle)
    {
        // A failed load leaves Prefab unset, and the pool stays unable to spawn.
        if (handle.Status == AsyncOperationStatus.Succeeded)
        {
            Prefab = handle.Result;
        }
    }


    public virtual Color GetColor()
    {
        return default;
    }

    public void StartDespawnWithDelay(GameObject go, float delay)
    {
        StartCoroutine(DespawnWithDelay(go, delay));
    }

    public override GameObject Spawn(Vector3 position, Quaternion rotation, Transform parent = null, bool worldPositionStays = true)
    {
        GameObject go = base.Spawn(position, rotation, parent, worldPositionStays);
        // Every prefab in this pool must carry a BallItem, because the pool writes itself into
        // that component on each spawn.
        go.GetComponent<BallItem>().pool = this;
        return go;
    }

    public IEnumerator DespawnWithDelay(GameObject go, float delay)
    {
        // WaitForSeconds counts scaled game time, so the delay stretches or shrinks with
        // Time.timeScale.
        yield return new WaitForSeconds(delay);
        Despawn(go);
    }

    /// <summary>
    /// Builds a new list with the despawned clones first and the spawned clones after them. Either
    /// source may be null or empty, and then the result is empty.
    /// </summary>
    public List<GameObject> GetSpawnedAndDespawnedBall()
    {
        List<GameObject> ball = new();
        
        if (despawnedClones != null)
        {
            ball.AddRange(despawnedClones);
        }

        if (spawnedClonesList != null && spawnedClonesList.Count > 0)
        {
            ball.AddRange(spawnedClonesList);
        }
        
        return ball;
    }
    
    public virtual BallItem SpawnBall(Vector3 position, Quaternion rotation, Vector3 dirForward = default, Transform parent = null, bool worldPositionStays = true)
    {
        GameObject go = null;
        // A pool without its prefab yet spawns nothing, and the caller gets null.
        if (!TrySpawn(position, rotation, parent, worldPositionStays, ref go))
            return null;
        BallItem ballItem = go.GetComponent<BallItem>();

        // The id comes from the generator for this pool's PreSpawnBallType, and Init stores it
        // together with the owning pool.
        byte ballId = BallIdGenerator.GetBallId(type);
        ballItem.Init(ballId, this);

        return ballItem;
    }

    public bool CheckIfBallIsAvailableInGameMode()
    {
        // Matching is by prefab name against the mode's ballAvailable entries, so Prefab must
        // already be loaded when this runs.
        for (int i = 0; i < SingletonMB<GameType>.Instance.modeData.ballAvailable.Count; i++)
        {
            if (SingletonMB<GameType>.Instance.modeData.ballAvailable[i].name == Prefab.name)
            {
                return true;
            }
        }
        return false;
    }
    
    public virtual void Reset()
    {
        ResetBallSize();
    }

    public void ResetBallSize()
    {
        foreach (var ball in GetSpawnedAndDespawnedBall())
        {
            // Null entries are skipped, and every other ball must have a BallSize component.
            if(ball != null)
                ball.GetComponent<BallSize>().Shrink();
        }
    }

    public virtual void OnMMEvent(DralaLioEvent engineEvent)
    {
        if (engineEvent.EventType == DralaLioEventTypes.NewMatch)
        {
            // Balls are shrunk back before the availability check, so a new match starts with
            // reset ball sizes.
            Reset();
            
            isAvailableInGameMode = CheckIfBallIsAvailableInGameMode();
            
            PoolManager poolManager = GetComponentInParent<PoolManager>();
            // A listed pool is only ever removed, and an unlisted pool is only ever added. For
            // example, a pool that is available but has canBeRandomlySpawn false stays out of
            // availablePools.
            if (poolManager.availablePools.Contains(this))
            {
                if (!isAvailableInGameMode)
                {
                    poolManager.availablePools.Remove(this);
                }
            }
            else
            {
                if (isAvailableInGameMode && canBeRandomlySpawn)
                {
                    poolManager.availablePools.Add(this);
                }

                // The golden-ball registration happens only in the branch where this pool was not
                // already listed.
                if (type == PreSpawnBallType.GoldenBall)
                {
                    poolManager.goldenBallPool = this;
                }
            }
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        EventRegister.MMEventStartListening<DralaLioEvent>(this);
        
        // The tick handler is added here and removed in OnDisable.
        SingletonMB<LevelManagerServer>.Instance.OnTick += Tick;
    }

    protected override void OnDisable()
    {
        // The addressable asset is released whenever the pool is disabled, so the next LoadAssets
        // call with Prefab cleared has to load it again.
        ballPrefabAssetReference.ReleaseAsset();
        base.OnDisable();
        EventRegister.MMEventStopListening<DralaLioEvent>(this);
        // The level may already be gone when the scene is torn down.
        LevelManagerServer levelManager = SingletonMB<LevelManagerServer>.Instance;
        if (levelManager != null)
            levelManager.OnTick -= Tick;
    }
}
