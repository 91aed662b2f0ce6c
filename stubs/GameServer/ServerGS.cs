// Stand-in for the game's network service connection: the server side of the online game service
// (not part of this program). Present only when the match runs online; it receives the server's
// messages and the scene changes it must relay, and here it writes each one to the log.
using System.Collections.Generic;
using UnityEngine;

public class ServerGS : SingletonMB<ServerGS>
{
    /// <summary>
    /// Where the service delivers client messages (joins, inputs, clock sync).
    /// </summary>
    public IServiceGameServerListener ServiceGameServerListener { get; set; }

    public void Send(string message, params object[] args)
    {
        Debug.Log("[ServerGS] " + ServerSenderOffline.FormatMessage(message, args));
    }

    public void LoadPodiumScene(byte[] finalOrder)
    {
        Send(nameof(LoadPodiumScene), finalOrder);
    }

    public void WaitingForServerToLoadScene(string sceneName, List<PlayerMatchInfo> players, int modeId)
    {
        Send(nameof(WaitingForServerToLoadScene), sceneName, players, modeId);
    }
}
