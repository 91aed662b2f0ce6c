/*
 * Sets up a tie-breaker match: the constructor flags the game as a tie breaker and publishes
 * TieBreaker, and a confirm press by any player (Kick on Switch, Roll elsewhere) switches to the
 * tie-breaker mode and loads its scene once.
 */
using System.Linq;
using FMODUnity;
using UnityEngine;


public class RoomState_TieBreaker : RoomStateBase
{
    bool done;

    public RoomState_TieBreaker(LevelManagerServer room) : base(room)
    {
        GameManager.Instance.isTieBreaker = true;
        // The mode description is flagged for display only when sameModeForTieBreaker is false.
        if(!GameManager.Instance.gameType.gameModeData.sameModeForTieBreaker) GameManager.Instance.gameType.showGameModeDescription = true;
        room.State.Value = GameState.TieBreaker;
        room.Sender.UpdateState(GameState.TieBreaker);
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

        if (room.PlayersMatch.Any(el => el.ThisTickInput.RollDown))
        {
            Execute();
        }
    }

    private void Execute()
    {
        MatchInfoData matchInfoData = MatchInfoHolder.Instance.GetMatchInfo();
        MultiplayerModeData modeData = GameManager.Instance.gameType.gameModeData.TieBreakerMode;
        GameType.Instance.SetMutliplayerGameModeData(modeData);

        // A random stage is picked when the mode lists stages; otherwise the previous scene name
        // is kept.
        if (modeData.stagesName.Length > 0)
            matchInfoData.SceneName = modeData.GetRandomSceneName();

        // ModeId is looked up from the tie-breaker mode so ServerGS and clients receive the id of
        // the mode actually played.
        matchInfoData.ModeId = GameModeInventory.Instance.GetIdFromMode(modeData);

        if (ServerGS.Instance != null)
            ServerGS.Instance.WaitingForServerToLoadScene(matchInfoData.SceneName, matchInfoData.PlayersInfos, matchInfoData.ModeId);
        
        // Resets the same audio parameter to 0 that the game-over state resets before its scene
        // change.
        RuntimeManager.StudioSystem.setParameterByName("Game Mode (map)", 0);
        AddressableSceneManager.Instance.LoadAddressableLevel("Assets/Scenes/Finished/Multiplayer/" + matchInfoData.SceneName + ".unity", true, false);
        
        done = true;
    }
}
