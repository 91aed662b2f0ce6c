/*
 * A player spawn checkpoint with a team; it reports whether the area is free by asking the
 * BallSpawnPoint on the same object.
 */
using MoreMountains.TopDownEngine;
using DralaLio.Config.Settings;
using UnityEngine;

public class PlayerSpawnPoint : CheckPoint
{
    public bool firstSpawnPoint = false;
    public Team teamAssigned;
    public BallSpawnPoint spawnPoint;
    

    private void Start()
    {
        spawnPoint = GetComponent<BallSpawnPoint>();
    }


    public bool CanSpawnInArea()
    {
        return spawnPoint.CanSpawnInArea();
    }
}
