/*
 * Routes game-service callbacks into the level manager for offline play: joins update the room
 * state, single inputs go to ReceiveInputs, and time-sync requests are answered with the client's
 * time and the server's current time.
 */
using DralaLio;
using UnityEngine;

public class ServerListenerOffline : IServiceGameServerListener
{
    LevelManagerServer levelManager;
    public ServerListenerOffline(LevelManagerServer levelManager) { this.levelManager = levelManager; }
    public void PlayerJoined(byte playerId)
    {
        levelManager.RoomState.PlayerJoined(playerId);
    }

    public void SendInputs(uint tickId, byte playerId, TickInput input, uint lastStateTickId)
    {
        levelManager.ReceiveInputs(tickId, playerId, input, lastStateTickId);
    }

    public void SendInputs(uint tickId, byte playerId, TickInput[] tickInputs)
    {
    }

    public void TimeSyncRequest(byte playerId, uint clientTimeMs)
    {
        levelManager.Sender.TimeSyncResponse(playerId, clientTimeMs, levelManager.TimeData.TimeMs);
    }
}
