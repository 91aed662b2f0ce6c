/*
 * Keeps the level's pickable objects keyed by their byte Id, advancing each one on Tick and
 * copying each one's current state into a game snapshot under its Id.
 */
using System.Collections.Generic;
using DralaLio;
using DralaLio.Props;

public class PickablesManager
{
    private LevelManagerServer levelManager;
    private Dictionary<byte, PickableObject> Pickabales = new Dictionary<byte, PickableObject>();

    public PickablesManager(LevelManagerServer levelManager)
    {
        this.levelManager = levelManager;
    }
    public void Tick()
    {
        foreach (var pickableObject in Pickabales.Values)
        {
            pickableObject.Tick();
        }
    }

    public void GetWorldState(ref GameSnapshot gameSnapshot)
    {
        foreach (var pickable in Pickabales)
        {
            byte key = pickable.Key;
            PickableItemState state = pickable.Value.GetState();
            gameSnapshot.AddPickableState(key, state);
        }
    }

    public void Add(PickableObject pickableObject)
    {
        // An object whose Id is already stored replaces the earlier entry, so each Id maps to one
        // object.
        Pickabales[pickableObject.Id] = pickableObject;
    }

    public void Remove(PickableObject pickableObject)
    {
        Pickabales.Remove(pickableObject.Id);
    }
}
