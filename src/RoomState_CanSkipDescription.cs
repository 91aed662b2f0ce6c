/*
 * Sets and broadcasts CanSkipDescriptionScreen, then switches the room to RoomState_RevealPlayers
 * on the first tick where any player presses KickDown on Switch or RollDown on other platforms.
 * Each tick reads only that tick's input.
 */
using System.Linq;
using UnityEngine;

public class RoomState_CanSkipDescription : RoomStateBase
{
    public RoomState_CanSkipDescription(LevelManagerServer room) : base(room)
    {
        room.State.Value = GameState.CanSkipDescriptionScreen;
        room.Sender.UpdateState(GameState.CanSkipDescriptionScreen);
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
