using MoreMountains.Tools;

/// <summary>
/// The game's own event, broadcast to every MMEventListener&lt;DralaLioEvent&gt; through
/// MMEventManager. Objects carries the trigger's extra arguments (for example the player concerned).
/// </summary>
public struct DralaLioEvent
{
    public DralaLioEventTypes EventType;
    public object[] Objects;

    public DralaLioEvent(DralaLioEventTypes eventType, object[] objects)
    {
        EventType = eventType;
        Objects = objects;
    }

    public static void Trigger(DralaLioEventTypes eventType, params object[] objects)
    {
        MMEventManager.TriggerEvent(new DralaLioEvent(eventType, objects));
    }
}
