/*
 * Launches balls and respawning players from a spawn tube in two stages. StartBallSpawn or
 * StartPlayerSpawn parks the item as the pending prespawn, tells the network sender, and schedules
 * a repel at 1.83 s and SpawnBall at 1.9 s, so the exit area is cleared just before launch;
 * StopSpawn cancels both and drops the pending item. SpawnBall moves the pending item, or a fresh
 * pool ball when none is pending, to spawnPoint and sends it along the spawner's right axis.
 * Separately, StartDespawn remembers a ball still flagged for tube despawn, and DespawnBall
 * removes it.
 */
using DG.Tweening;
using DralaLio.BallComponent;
using System;
using UnityEngine;

public class BallSpawner : BallSpawnPoint
{
    public byte Id;
    public BallPool currentPool;

    public Transform spawnPoint;
    public Transform preSpawnPoint;

    public float speedOnSpawn = 15;

    //player spawning
    public float playerSpeedOnSpawn;
    public SpeedState playerSpeedStateOnSpawn;


    public float maxAngle = 0;

    public BallPool specialPool;
    public PreSpawnBallType specialType;
    public SpeedState speedOnSpecial;
    public float distToDespawn;

    #region TeamAssignement
    public Team teamAssigned;
    #endregion

    [SerializeField] private BallRepealer ballRepealer;


    private void Start()
    {

    }

    public bool HasPrespawned() 
    {
        return prespawn != null;
    }

    public DralaLio.BallComponent.BallItem StartBallSpawn(BallPool pool)
    {
        currentPool = pool;
        // The local shadows the field of the same name; the field is set two lines below.
        var prespawn = currentPool.SpawnBall(preSpawnPoint.position, Quaternion.identity, transform.forward, null, true);
        if (prespawn == null)
            return null;
        BallOwner ballOwner = prespawn.BallOwner;
        this.prespawn = prespawn;

        // 255 is sent when the ball has no BallOwner component.
        byte ownerId = ballOwner ? ballOwner.GetOwner().PlayerId : (byte)255;
        
        Invoke(nameof(RepealBall), 1.83f);
        Invoke(nameof(SpawnBall), 1.9f);
        SingletonMB<LevelManagerServer>.Instance.Sender.SpawnerBallSpawn(Id, currentPool.type, ownerId);
        return prespawn;
    }

    public void StartPlayerSpawn(PlayerItem player)
    {
        prespawn = player;
        Invoke(nameof(RepealBall), 1.83f);
        Invoke(nameof(SpawnBall), 1.9f);
        SingletonMB<LevelManagerServer>.Instance.Sender.SpawnerPlayerSpawn(Id, player.Id);
    }

    public void StartDespawn(DralaLio.BallComponent.BallItem ball)
    {
        if (ball.SpawnerTag.shouldBeDespawnByTube)
        {
            toDespawn = ball;
        }
    }

    public void StopSpawn()
    {
        CancelInvoke(nameof(RepealBall));
        CancelInvoke(nameof(SpawnBall));
        prespawn = null;
    }

    public void RepealBall() 
    {
        ballRepealer.RepealBall();
    }

    [ContextMenu("spawn")]
    public void SpawnBall()
    {
        ComponentManager createdBall;

        // Without a pending item a ball is taken from currentPool, so a prior StartBallSpawn must
        // have set it.
        if(prespawn == null)
        {
            createdBall = currentPool.SpawnBall(spawnPoint.position, Quaternion.identity, transform.forward, null, true);
        }
        else
        {
            PlayerItem playerItem = prespawn as PlayerItem;
            if (playerItem != null)
            {
                playerItem.Reset();
                playerItem.StateManager.ChangeState(PlayerState.FLY);
            }

            createdBall = prespawn;
            createdBall.transform.position = spawnPoint.position;
        }

        if (createdBall == null)
            return;

        // Items with a radius above 0.5 are shifted along right plus up by the excess so they
        // clear the tube: radius 1.5 moves by (right + up) * 1.
        if (createdBall.BallSize.Radius > 0.5f) 
        {
            createdBall.transform.position = spawnPoint.position + (this.transform.right + transform.up) * (createdBall.BallSize.Radius - 0.5f);
        }

        // Cleared so a later call does not relaunch the same item.
        prespawn = null;

        if (createdBall is PlayerItem)
        {
            createdBall.BallSpeedState.SetSpeedState(playerSpeedStateOnSpawn);
        }
        else
        {
            createdBall.BallSpeedState.SetSpeedState(currentPool.speedStateOnSpawn);
        }

        // The launch direction starts as the spawner's right axis flattened onto XZ.
        Vector2 baseAngle = new Vector2(this.transform.right.x, this.transform.right.z);

        // Only non-player balls from pools with spawnWithAngle get a random turn between -maxAngle
        // and maxAngle; with the default maxAngle of 0 the direction is unchanged.
        if (!(createdBall is PlayerItem) && currentPool != null && currentPool.spawnWithAngle)
        {
            baseAngle = MathUtils.Rotate(baseAngle, UnityEngine.Random.Range(-maxAngle, maxAngle));
        }

        Vector3 newAngle = new Vector3(baseAngle.x, 0, baseAngle.y);


        if (createdBall is PlayerItem)
        {
            createdBall.ItemController.SetTheoreticalVelocity(newAngle * playerSpeedOnSpawn);
            PlayerItem playerRespawn = (PlayerItem)createdBall;
            if (playerRespawn.OnRespawn != null) 
            {
                playerRespawn.OnRespawn();
            }
        }
        else
        {
            createdBall.ItemController.SetTheoreticalVelocity(newAngle * speedOnSpawn);
        }

        DralaLioEvent.Trigger(DralaLioEventTypes.BallSpawn);
    }



    public void SpawnSpecial()
    {
        // Looks the pool up by specialType on every call, replacing whatever specialPool held.
        specialPool = SingletonMB<PoolManager>.Instance.GetPoolFromType(specialType);

        if (specialPool != null)
        {
            var specialBall = specialPool.SpawnBall(spawnPoint.position, Quaternion.identity, transform.forward, null, true);
            if (specialBall == null)
                return;
            // Initialize marks the ball as tube-despawnable until its first contact with a wall,
            // ball or player.
            specialBall.SpawnerTag.Initialize();
            specialBall.BallSpeedState.SetSpeedState(speedOnSpecial);
            // Unlike SpawnBall, this uses the full 3D right axis with no random turn.
            specialBall.ItemController.SetTheoreticalVelocity(this.transform.right * speedOnSpawn);
        }
    }

    public void DespawnBall() 
    {
        DespawnBall(toDespawn);
        toDespawn = null;
    }

    public void DespawnBall(BallItem ball) 
    {
        // The flag is checked again here because a collision after StartDespawn can have cleared
        // it.
        if (ball.SpawnerTag.shouldBeDespawnByTube)
        {
            ball.Despawn();
        }
    }

    public BallItem toDespawn;

    private ComponentManager prespawn;

    /// <summary>
    /// Spawning is allowed only while nothing is inside the inherited radius list.
    /// </summary>
    public override bool CanSpawnInArea()
    {
        return ballsInRadius.Count == 0;
    }
}
