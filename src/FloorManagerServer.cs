/*
 * Runs the floor-collapse sequence on the server. After an OnStartFloorFall event sets isFalling,
 * Tick moves one tile at a time from remainingFloorTiles to fallingFloorTiles: first after
 * delayBeforeStartingFall, then every delayBetweenFall. Tick also ticks each falling tile until
 * that tile removes itself. Tiles are taken in list order when hasFallSequence is set, otherwise
 * at random. Reset restores the sumo zone radius saved in Awake and refills the lists.
 */
using System.Collections.Generic;
using MoreMountains.Tools;
using DralaLio;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Events;

public class FloorManagerServer : SingletonMB<FloorManagerServer>, MMEventListener<DralaLioEvent>
{
    public bool hasFallSequence;

    public List<FloorTileServer> floorTiles;
    public List<FloorTileServer> remainingFloorTiles;
    public List<FloorTileServer> fallingFloorTiles;

    public bool hasStarted;
    public bool isFalling;
    public float delayBeforeStartingFall;
    public float delayBetweenFall;
    private float startTime;

    public CapsuleCollider sumoZone;
    public float originalSumoZoneRadius;

    protected override void Awake()
    {
        base.Awake();

        originalSumoZoneRadius = sumoZone.radius;
    }

    public void Start()
    {
        Reset();
    }

    #region Tick

    public void Tick()
    {
        if (!isFalling)
            return;

        // startTime is checked before it advances, using a strict comparison. With a delay of 1
        // and a tick of 0.5, the values 0, 0.5 and 1.0 fail the check, and the fall fires on the
        // fourth tick, at 1.5.
        if ((!hasStarted && startTime > delayBeforeStartingFall) || (hasStarted && startTime > delayBetweenFall))
        {
            TriggerFall();

            hasStarted = true;
            startTime = 0;
        }

        startTime += TimeData.TickRate;

        // Tiles remove themselves from this list in FloorTileServer.Fall, which ends their
        // ticking; the list is walked from its end so a removal skips no tile.
        for (int i = fallingFloorTiles.Count - 1; i >= 0; i--)
            fallingFloorTiles[i].Tick();
    }
    #endregion


    public void Reset()
    {
        sumoZone.radius = originalSumoZoneRadius;

        isFalling = false;
        startTime = 0;
        hasStarted = false;

        remainingFloorTiles.Clear();
        fallingFloorTiles.Clear();
        remainingFloorTiles.AddRange(floorTiles);

        // Tiles that already fell are reset too, so their colliders are enabled again.
        for (int i = 0; i < floorTiles.Count; i++)
            floorTiles[i].Reset();
    }

    #region Random Fall
    public void TriggerFall()
    {
        // Once every tile is taken this does nothing, while the timer keeps cycling.
        if (remainingFloorTiles.Count > 0)
        {
            if (hasFallSequence)
                NextFloorTileTriggerFall();
            else
                RandomFloorTileTriggerFall();
        }
    }
    public void NextFloorTileTriggerFall()
    {
        // Index 0 is the earliest tile not yet taken, so tiles fall in the order of floorTiles.
        FloorTileTriggerFall(0);
    }

    public void RandomFloorTileTriggerFall()
    {
        int random = UnityEngine.Random.Range(0, remainingFloorTiles.Count);
        FloorTileTriggerFall(random);
    }

    public void FloorTileTriggerFall(int index)
    {
        FloorTileServer tile = remainingFloorTiles[index];

        remainingFloorTiles.Remove(tile);
        fallingFloorTiles.Add(tile);

        tile.StartFall();
    }
    #endregion

    public void OnMMEvent(DralaLioEvent dralaLioEvent)
    {
        // Only this event starts falling. Only Reset clears isFalling.
        if (dralaLioEvent.EventType == DralaLioEventTypes.OnStartFloorFall)
        {
            isFalling = true;
        }
    }

    protected void OnEnable()
    {
        this.MMEventStartListening<DralaLioEvent>();
    }

    protected void OnDisable()
    {
        this.MMEventStopListening<DralaLioEvent>();
    }
}
