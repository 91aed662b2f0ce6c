/// <summary>
/// Base for room states, holding the room and offering empty Tick and PlayerJoined hooks.
/// </summary>
public abstract class RoomStateBase
{
    protected LevelManagerServer room;

    public RoomStateBase(LevelManagerServer room)
    {
        this.room = room;
    }

    public virtual void Tick()
    {
    }

    public virtual void PlayerJoined(byte playerId)
    {
    }
}
