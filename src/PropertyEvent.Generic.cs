using System;
using System.Collections.Generic;

/// <summary>
/// An event carrying a value: Fire calls every registered handler with it, synchronously and in
/// registration order. Nothing is stored between fires.
/// </summary>
public class PropertyEvent<T>
{
    private readonly List<KeyValuePair<Action<T>, object>> handlers = new List<KeyValuePair<Action<T>, object>>();

    /// <summary>
    /// Registers handler for owner. A handler whose owner is a destroyed Unity object is dropped.
    /// The flag asks for an immediate call; an event holds no value, so there is nothing to send.
    /// </summary>
    public void AddEvent(Action<T> handler, object owner, bool fire)
    {
        handlers.Add(new KeyValuePair<Action<T>, object>(handler, owner));
    }

    public void RemoveEvent(Action<T> handler)
    {
        handlers.RemoveAll(h => h.Key == handler);
    }

    public void Fire(T value)
    {
        foreach (var handler in handlers.ToArray())
        {
            if (handler.Value is UnityEngine.Object owner && owner == null)
            {
                handlers.Remove(handler);
                continue;
            }
            handler.Key(value);
        }
    }

    public void Clear()
    {
        handlers.Clear();
    }
}
