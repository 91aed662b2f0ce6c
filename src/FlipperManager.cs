/*
 * Holds the level's flippers keyed by their Id and ticks each one whenever Tick is called. Adding
 * a flipper whose Id is already stored replaces the earlier one.
 */
using System.Collections.Generic;
using UnityEngine;

public class FlipperManager
{
    private Dictionary<byte, Flipper> Flippers = new Dictionary<byte, Flipper>();
    private LevelManagerServer levelManager;

    public FlipperManager(LevelManagerServer levelManager)
    {
        this.levelManager = levelManager;
    }

    public void Tick()
    {
        foreach (Flipper flipper in Flippers.Values)
            flipper.Tick();
    }

    public void GetWorldState(ref GameSnapshot gameSnapshot)
    {
    }

    public void Add(Flipper flipper)
    {
        Flippers[flipper.Id] = flipper;
    }

    public void Remove(Flipper flipper)
    {
        Flippers.Remove(flipper.Id);
    }
}
