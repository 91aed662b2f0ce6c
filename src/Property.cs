using System;

/// <summary>
/// An observable value: every set of Value calls the registered handlers with the new value, in
/// registration order (a PropertyEvent&lt;T&gt; fired on each set).
/// </summary>
public class Property<T>
{
    private T _value;
    private readonly PropertyEvent<T> changed = new PropertyEvent<T>();

    public T Value
    {
        get => _value;
        set
        {
            _value = value;
            changed.Fire(value);
        }
    }

    /// <summary>
    /// Registers handler for owner. A handler whose owner is a destroyed Unity object is dropped.
    /// With fire set, the handler is called at once with the current value.
    /// </summary>
    public void AddEvent(Action<T> handler, object owner, bool fire)
    {
        changed.AddEvent(handler, owner, false);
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
        changed.RemoveEvent(handler);
    }
}
