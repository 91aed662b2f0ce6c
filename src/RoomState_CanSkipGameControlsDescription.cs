/*
 * Sets and broadcasts CanSkipGameControlsDescription, then switches the room to
 * RoomState_RevealPlayers on the first tick where any player presses KickDown on Switch or
 * RollDown on other platforms. Until then every Tick only reads the players' input.
 */
using System.Linq;
using UnityEngine;

public class RoomState_CanSkipGameControlsDescription : RoomStateBase
{
    public RoomState_CanSkipGameControlsDescription(LevelManagerServer room) : base(room)
    {
        room.State.Value = GameState.CanSkipGameControlsDescription;
        room.Sender.UpdateState(GameState.CanSkipGameControlsDescription);
    }

    public override void Tick()
    {
        if (Application.platform == RuntimePlatform.Switch)
        {
            if (room.PlayersMatch.Any(el => el.ThisTickInput.KickDown))
            {
                room.RoomState = new RoomState_RevealPlayers(room);
                return;
            }
        }
        else
        {
            if (room.PlayersMatch.Any(el => el.ThisTickInput.RollDown))
            {
                room.RoomState = new RoomState_RevealPlayers(room);
                return;
            }
        }
    }
}
