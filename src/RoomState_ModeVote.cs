/*
 * Runs the game-mode vote on the server: the constructor fetches the next vote options, keeps
 * their ids, opens an empty voter list per id and tells clients to show the vote. Each Tick
 * advances a millisecond counter, reads votes only between the reveal and vote durations, and
 * afterwards draws one vote and loads its mode.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


public class RoomState_ModeVote : RoomStateBase
{
    uint stateTimeCounterMS;
    uint revealStateDurationMS;
    uint voteStateDurationMS;
    uint timerMultiplier;
    Dictionary<int, List<byte>> votesByMode;
    int[] modesIds;
    bool done;

    public RoomState_ModeVote(LevelManagerServer room) : base(room)
    {
        // Voting is open from 1800 to 7800 ms of counter time, a 6000 ms window that shrinks once
        // everyone has voted.
        revealStateDurationMS = 1800;
        voteStateDurationMS = 7800;
        timerMultiplier = 1;
        List<MultiplayerModeData> options = GameType.Instance.GetNextVoteOptions();
        modesIds = GameModeInventory.Instance.GetModesIds(options);
        votesByMode = new Dictionary<int, List<byte>>();
        for (int i = 0; i < modesIds.Length; i++)
        {
            votesByMode[modesIds[i]] = new List<byte>();
        }
        room.Sender.ShowVoteEvent(modesIds);
    }

    public override void Tick()
    {
        if (done)
            return;
        // Each tick adds TickRateMs times the multiplier, so at multiplier 2 the rest of the
        // window passes in half the ticks.
        stateTimeCounterMS += TimeData.TickRateMs * timerMultiplier;
        if (stateTimeCounterMS < voteStateDurationMS)
        {
            if (stateTimeCounterMS >= revealStateDurationMS)
                ReceiveVote();
        }
        else
            CountVote();
    }

    private void ReceiveVote()
    {
        bool votesUpdated = false;
        foreach (var player in room.PlayersMatch)
        {
            // Roll, Kick and Third choose options 0, 1 and 2, so at least three ids are needed; a
            // choice removes the player from the other two lists, keeping each player in at most
            // one, and repeating the current choice changes nothing.
            if (player.ThisTickInput.RollDown && !votesByMode[modesIds[0]].Contains(player.PlayerId))
            {
                votesByMode[modesIds[0]].Add(player.PlayerId);
                votesByMode[modesIds[1]].Remove(player.PlayerId);
                votesByMode[modesIds[2]].Remove(player.PlayerId);
                votesUpdated = true;
            }

            if (player.ThisTickInput.KickDown && !votesByMode[modesIds[1]].Contains(player.PlayerId))
            {
                votesByMode[modesIds[1]].Add(player.PlayerId);
                votesByMode[modesIds[0]].Remove(player.PlayerId);
                votesByMode[modesIds[2]].Remove(player.PlayerId);
                votesUpdated = true;
            }

            if (player.ThisTickInput.ThirdDown && !votesByMode[modesIds[2]].Contains(player.PlayerId))
            {
                votesByMode[modesIds[2]].Add(player.PlayerId);
                votesByMode[modesIds[1]].Remove(player.PlayerId);
                votesByMode[modesIds[0]].Remove(player.PlayerId);
                votesUpdated = true;
            }
        }

        // Once the vote total reaches the match player count, the counter runs at double speed for
        // the rest of the window.
        if (timerMultiplier != 2 && GetVoteCount() == room.PlayersMatch.Count)
            timerMultiplier = 2;

        // Clients receive the vote table only on ticks where some vote changed.
        if (votesUpdated)
            room.Sender.UpdateVote(votesByMode);
    }

    private int GetVoteCount()
    {
        int voteCount = 0;
        foreach (var vote in votesByMode.Values)
        {
            voteCount += vote.Count;
        }
        return voteCount;
    }

    private void CountVote()
    {
        // Drawing one vote from the pooled lists weights each mode by its votes: with 2, 1 and 0
        // votes, the first mode wins with chance 2/3.
        List<byte> votes = new List<byte>();
        foreach (var item in votesByMode.Values)
        {
            votes.AddRange(item);
        }

        int chosenId = 0;
        byte winningVote = byte.MaxValue;
        if (votes.Count > 0)
        {
            winningVote = votes[Random.Range(0, votes.Count)];
            foreach (var item in votesByMode)
            {
                if (item.Value.Contains(winningVote))
                {
                    chosenId = item.Key;
                    break;
                }
            }
        }
        else
        {
            // With no votes every offered mode is equally likely, and winningVote stays
            // byte.MaxValue.
            chosenId = votesByMode.Keys.ToArray()[Random.Range(0, votesByMode.Count)];
        }
        SendNextGameInfo(chosenId, winningVote);
        done = true;
    }

    private void SendNextGameInfo(int modeId, byte winningVote)
    {
        // The chosen mode becomes the current one and leaves currentPool; the scene name is
        // replaced only when the mode lists stages.
        MultiplayerModeData modeData = GameModeInventory.Instance.MultiplayerModes[modeId];
        GameType.Instance.SetMutliplayerGameModeData(modeData);

        GameType.Instance.currentPool.Remove(modeData);

        MatchInfoData matchInfo = MatchInfoHolder.Instance.GetMatchInfo();
        matchInfo.ModeId = modeId;

        if (modeData.stagesName.Length > 0)
            matchInfo.SceneName = GameType.Instance.GetSceneName(modeData);

        // Clients get the mode, scene, players and winning voter before the level load starts.
        room.Sender.NextModeVote(matchInfo.ModeId, matchInfo.SceneName, matchInfo.PlayersInfos, winningVote);

        AddressableSceneManager.Instance.LoadAddressableLevel("Assets/Scenes/Finished/Multiplayer/" + matchInfo.SceneName + ".unity", true, false);
    }
}
