/*
 * First room state: it builds the match's players and spawn points from the match info, then waits
 * for every player to join before moving on. When a ServerGS instance exists, needToJoinCount
 * starts at the player count and each PlayerJoined call lowers it by one; without one it stays 0,
 * so the first Tick proceeds at once. Every path out of Tick leads to RoomState_PostCard.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class RoomState_Initialisation : RoomStateBase
{
    MatchInfoData matchInfo;

    public RoomState_Initialisation(LevelManagerServer room) : base(room)
    {
        // The state is only set here, not broadcast; each joining player is sent it individually
        // in PlayerJoined.
        room.State.Value = GameState.Initialisation;
        room.TimeData.Init();
        matchInfo = SingletonMB<MatchInfoHolder>.Instance.GetMatchInfo();
        InitPlayers();
        InitSpawnPoints();

        //dont wait for initialisation in editor
        if (SingletonMB<ServerGS>.Instance != null)
        {
            needToJoinCount = matchInfo.PlayersInfos.Count;
        }
    }

    void InitPlayers()
    {
        var players = matchInfo.PlayersInfos;

        var setupDatas = room.GameGeneralData.playerSetupDatas;

        for (int i = 0; i < players.Count; i++)
        {
            var info = players[i];
            var playerId = info.PlayerId;

            // PlayerId indexes the setup data array, so every id must lie within playerSetupDatas;
            // Players.Add throws if an id repeats.
            var setupData = setupDatas[playerId];

            var player = new PlayerMatch(playerId, info.Name, setupData, info.isBot, info.isReplacementBot);

            room.Players.Add(playerId, player);
            room.PlayersMatch.Add(player);
        }
    }

    void InitSpawnPoints()
    {
        GameObject[] gos = GameObject.FindGameObjectsWithTag("OriginalSpawnPoint");

        // Each object tagged OriginalSpawnPoint becomes one entry, in the order
        // FindGameObjectsWithTag returns them.
        room.SpawnPoints = gos.Select(el => el.GetComponent<MoreMountains.TopDownEngine.CheckPoint>()).ToList();
    }

    public override void Tick()
    {
        if (needToJoinCount > 0)
        {
            return;  
        }
        
        if (SingletonMB<GameManager>.Instance.isTieBreaker)
        {
            // In a tie breaker, the tied players are sent to clients along with the flag before
            // the post card starts.
            List<IPlayerMatch> players = new List<IPlayerMatch>();
            var tiedPlayers = SingletonMB<GameManager>.Instance.players;

            for (int i = 0; i < tiedPlayers.Count; i++)
            {
                players.Add(tiedPlayers[i]);
            }

            room.Sender.UpdateTieBreaker(SingletonMB<GameManager>.Instance.isTieBreaker, players);

            if (SingletonMB<GameManager>.Instance.gameType.originalGameModeData.sameModeForTieBreaker)
            {
                room.RoomState = new RoomState_PostCard(room);
                return;
            }
            else
            {
                room.RoomState = new RoomState_PostCard(room);
                return;
            }
        }
        if (!room.GameManager.maxScoreReached && room.GameModeData.gameMode != GameMode.Demo)
        {
            if (room.GameType.showGameModeDescription)
                room.RoomState = new RoomState_PostCard(room);
            else
                room.RoomState = new RoomState_PostCard(room);

            return;
        }
        else
        {
            room.RoomState = new RoomState_PostCard(room);
        }
    }

    int needToJoinCount = 0;

    public override void PlayerJoined(byte playerId)
    {
        room.Sender.UpdateState(playerId, GameState.Initialisation);

        needToJoinCount--;
    }
}
