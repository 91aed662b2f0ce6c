/*
 * Server state for a fixed next match: it publishes NonRandomMatch, then a confirm press by any
 * player loads the current mode's scene once.
 */
using System.Linq;
using FMODUnity;
using UnityEngine;


public class RoomState_NonRandomMatch : RoomStateBase
{
    bool done;

    public RoomState_NonRandomMatch(LevelManagerServer room) : base(room)
    {
        room.State.Value = GameState.NonRandomMatch;
        room.Sender.UpdateState(GameState.NonRandomMatch);
    }

    public override void Tick()
    {
        if (done)
            return;
        if (Application.platform == RuntimePlatform.Switch)
        {
            if (room.PlayersMatch.Any(el => el.ThisTickInput.KickDown))
            {
                Execute();
            }
            return;
        }
        // Outside Switch a Roll press counts only while Time.timeScale is exactly 1; on Switch a
        // Kick press counts without that check.
        if (room.PlayersMatch.Any(el => el.ThisTickInput.RollDown && Time.timeScale==1))
        {
            Execute();
        }
    }

    private void Execute()
    {
        MatchInfoData matchInfoData = MatchInfoHolder.Instance.GetMatchInfo();
        // The scene name is rebuilt from the current mode data; a ServerGS instance is first told
        // which scene, players and mode to wait for, and the local addressable load runs either
        // way.
        matchInfoData.SceneName = GameType.Instance.GetSceneName(GameType.Instance.gameModeData);

        if (ServerGS.Instance != null)
            ServerGS.Instance.WaitingForServerToLoadScene(matchInfoData.SceneName, matchInfoData.PlayersInfos, matchInfoData.ModeId);

        AddressableSceneManager.Instance.LoadAddressableLevel("Assets/Scenes/Finished/Multiplayer/" + matchInfoData.SceneName + ".unity", true, false);
       
        done = true;
    }
}
