using System;
using System.Collections.Generic;

/// <summary>
/// An observable value: every set of Value (and every Fire) calls the registered handlers with the
/// new value, in registration order.
/// </summary>
public class Property<T>
{
    private T _value;
    private readonly List<KeyValuePair<Action<T>, object>> handlers = new List<KeyValuePair<Action<T>, object>>();

    public T Value
    {
        get => _value;
        set
        {
            _value = value;
            Notify();
        }
    }

    /// <summary>
    /// Registers handler for owner. A handler whose owner is a destroyed Unity object is dropped.
    /// With fire set, the handler is called at once with the current value.
    /// </summary>
    public void AddEvent(Action<T> handler, object owner, bool fire)
    {
        handlers.Add(new KeyValuePair<Action<T>, object>(handler, owner));
        if (fire)
        {
            handler(_value);
        }
    }

    /// <summary>
    /// Registers handler and calls it with the current value (callers pass fire = true).
    /// </summary>
    public void AddEventAndFire(Action<T> handler, object owner, bool fire)
    {
        AddEvent(handler, owner, fire);
    }

    public void RemoveEvent(Action<T> handler)
    {
        handlers.RemoveAll(h => h.Key == handler);
    }

    /// <summary>
    /// Sets the value and notifies, like the Value setter.
    /// </summary>
    public void Fire(T value)
    {
        Value = value;
    }

    public void Clear()
    {
        handlers.Clear();
    }

    private void Notify()
    {
        foreach (var handler in handlers.ToArray())
        {
            if (handler.Value is UnityEngine.Object owner && owner == null)
            {
                handlers.Remove(handler);
                continue;
            }
            handler.Key(_value);
        }
    }
}
