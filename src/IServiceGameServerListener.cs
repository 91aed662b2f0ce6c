/// <summary>
/// Client to server messages, as the network service (or a local host) delivers them.
/// </summary>
public interface IServiceGameServerListener
{
    void PlayerJoined(byte playerId);

    void SendInputs(uint tickId, byte playerId, TickInput input, uint lastStateTickId);

    /// <summary>
    /// A batch of inputs, newest first: index 0 is tickId, index i is tickId - i.
    /// </summary>
    void SendInputs(uint tickId, byte playerId, TickInput[] inputs);

    void TimeSyncRequest(byte playerId, uint clientTimeMs);
}
