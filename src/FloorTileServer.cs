/*
 * Server side of one floor tile. StartFall only announces the start over the network. The drop is
 * timed by Tick, which the floor manager calls while the tile is in its falling list. After
 * timeToDrop, Fall disables the collider, leaves that list, reports the fall and raises OnFall.
 */
using System.Collections.Generic;
using DralaLio;
using UnityEngine;
using UnityEngine.Events;

public class FloorTileServer : MonoBehaviour
{
    bool hasFallen;

    [SerializeField] private Collider collider;
    [SerializeField] private float timeToDrop;
    [SerializeField] private byte Id;
    private float startTime;

    [SerializeField] private UnityEvent OnFall;

    public void Resize(float size)
    {
        // Sets the manager's sumo zone radius, searching from this tile's parent upward.
        transform.parent.GetComponentInParent<FloorManagerServer>().sumoZone.radius = size;
    }

    #region Tick

    public void Tick()
    {
        // The check precedes the increment, so a timeToDrop of zero makes the tile fall on its
        // first tick.
        if (!hasFallen && startTime >= timeToDrop)
            Fall();

        startTime += TimeData.TickRate;
    }
    #endregion

    public void Reset()
    {
        startTime = 0;
        hasFallen = false;
        collider.enabled = true;
    }

    public void StartFall()
    {
        SingletonMB<LevelManagerServer>.Instance.Sender.Tile_StartFalling(Id);
    }

    public void Fall()
    {
        Debug.Log($"{gameObject} fell");

        hasFallen = true;
        collider.enabled = false;
        SingletonMB<FloorManagerServer>.Instance.fallingFloorTiles.Remove(this);
        SingletonMB<LevelManagerServer>.Instance.Sender.Tile_Fell(Id);
        OnFall?.Invoke();
    }
}
