/*
 * Forwards game-service callbacks into the level manager for online play: joins update the room
 * state, single inputs and input batches go to the matching ReceiveInputs overload, and time-sync
 * requests are answered with the client's time and the server's current time.
 */
using DralaLio;
using UnityEngine;

public class ServerListenerOnline : IServiceGameServerListener
{
    private LevelManagerServer levelManager;
    public ServerListenerOnline(LevelManagerServer levelManagerDralaLio) { levelManager = levelManagerDralaLio; }
    public void PlayerJoined(byte playerId)
    {
        levelManager.RoomState.PlayerJoined(playerId);
    }

    public void SendInputs(uint tickId, byte playerId, TickInput input, uint lastStateTickId)
    {
        levelManager.ReceiveInputs(tickId, playerId, input, lastStateTickId);
    }

    public void SendInputs(uint tickId, byte playerId, TickInput[] inputs)
    {
        levelManager.ReceiveInputs(tickId, playerId, inputs);
    }

    public void TimeSyncRequest(byte playerId, uint clientTimeMs)
    {
        levelManager.Sender.TimeSyncResponse(playerId, clientTimeMs, levelManager.TimeData.TimeMs);
    }
}
