/*
 * Server room state for game over: the constructor publishes GameOver to the room and to clients,
 * and each Tick waits for any match player's confirm press (Kick on Switch, Roll elsewhere) before
 * loading the podium with the final order.
 */
using System.Linq;
using FMODUnity;
using UnityEngine;


public class RoomState_GameOver : RoomStateBase
{
    bool done;

    public RoomState_GameOver(LevelManagerServer room) : base(room)
    {
        room.State.Value = GameState.GameOver;
        room.Sender.UpdateState(GameState.GameOver);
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
        byte[] finalOrder = GameManager.Instance.GetFinalOrder();
        RuntimeManager.StudioSystem.setParameterByName("Game Mode (map)", 0);
        MatchInfoHolder.Instance.FinalOrder = finalOrder;
        // With a ServerGS instance the podium load goes through it with the order; otherwise the
        // scene manager loads it locally.
        if (ServerGS.Instance != null)
            ServerGS.Instance.LoadPodiumScene(finalOrder);
        else
            AddressableSceneManager.Instance.LoadPodium();
        // Set last so Tick returns early and Execute runs only once.
        done = true;
    }
}
