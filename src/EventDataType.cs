/// <summary>
/// Highlights the action evaluators send to clients (IServiceGameServer.ActionEventData).
/// </summary>
public enum EventDataType
{
    Assist,
    DoubleKill,
    TripleKill,
    LongShot,
    BASKET_REBOUND,
    ACE_REBOUND,
    REVENGE,
    SAVE
}
