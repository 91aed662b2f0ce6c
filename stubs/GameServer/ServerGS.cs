// Stand-in for the game's network service connection: the server side of the online game service
// (not part of this program). Present only when the match runs online. It carries what the
// clients send (joins, clock sync, batched inputs) to the server's listener, writes each message
// the server sends to the log and delivers it to whoever listens for the clients, and loads the
// podium when the server asks for it.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class ServerGS : SingletonMB<ServerGS>
{
    /// <summary>
    /// Where the service delivers client messages (joins, inputs, clock sync).
    /// </summary>
    public IServiceGameServerListener ServiceGameServerListener { get; set; }

    /// <summary>
    /// Each message the server sends (name and arguments), as the service hands it to the clients.
    /// </summary>
    public event Action<string, object[]> Delivered;

    public void Send(string message, params object[] args)
    {
        Debug.Log("[ServerGS] " + ServerSenderOffline.FormatMessage(message, args));
        Delivered?.Invoke(message, args);
    }

    public void PlayerJoined(byte playerId)
    {
        ServiceGameServerListener.PlayerJoined(playerId);
    }

    public void TimeSyncRequest(byte playerId, uint clientTimeMs)
    {
        ServiceGameServerListener.TimeSyncRequest(playerId, clientTimeMs);
    }

    /// <summary>
    /// A client's inputs, newest first: index 0 is tickId, index i is tickId - i.
    /// </summary>
    public void SendInputs(uint tickId, byte playerId, TickInput[] inputs)
    {
        ServiceGameServerListener.SendInputs(tickId, playerId, inputs);
    }

    /// <summary>
    /// The service loads the podium for the server and every client.
    /// </summary>
    public void LoadPodiumScene(byte[] finalOrder)
    {
        Send(nameof(LoadPodiumScene), finalOrder);
        SceneManager.LoadScene(AddressableSceneManager.PodiumSceneName);
    }

    /// <summary>
    /// The server is about to load this scene (it loads it itself right after): the service holds
    /// the clients until the new scene's server says it is ready.
    /// </summary>
    public void WaitingForServerToLoadScene(string sceneName, List<PlayerMatchInfo> players, int modeId)
    {
        Send(nameof(WaitingForServerToLoadScene), sceneName, players, modeId);
    }
}
