/// <summary>
/// What a local client calls on the level manager: joining, clock sync and inputs.
/// </summary>
public interface ILevelManager
{
    void PlayerJoined();

    void TimeSyncRequest(uint timeMs);

    void SendInputs(uint tickId, byte playerId, TickInput tickInput, uint lastStateReceivedId);
}
