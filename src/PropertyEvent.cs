using System;
using System.Collections.Generic;

/// <summary>
/// An event without a value: Fire calls every registered handler, in registration order.
/// </summary>
public class PropertyEvent
{
    private readonly List<KeyValuePair<Action, object>> handlers = new List<KeyValuePair<Action, object>>();

    /// <summary>
    /// Registers handler for owner. A handler whose owner is a destroyed Unity object is dropped.
    /// With fire set, the handler is called at once.
    /// </summary>
    public void AddEvent(Action handler, object owner, bool fire)
    {
        handlers.Add(new KeyValuePair<Action, object>(handler, owner));
        if (fire)
        {
            handler();
        }
    }

    public void RemoveEvent(Action handler)
    {
        handlers.RemoveAll(h => h.Key == handler);
    }

    public void Fire()
    {
        foreach (var handler in handlers.ToArray())
        {
            if (handler.Value is UnityEngine.Object owner && owner == null)
            {
                handlers.Remove(handler);
                continue;
            }
            handler.Key();
        }
    }

    public void Clear()
    {
        handlers.Clear();
    }
}
