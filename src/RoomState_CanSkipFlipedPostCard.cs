/*
 * Sets and broadcasts CanSkipFlipPostCard, then on the first tick where any player presses
 * KickDown on Switch or RollDown on other platforms, moves the room to
 * RoomState_GameControlsDescription. This step follows the flipped post card.
 */
using System.Linq;
using UnityEngine;
public class RoomState_CanSkipFlipedPostCard : RoomStateBase
{
    public RoomState_CanSkipFlipedPostCard(LevelManagerServer room) : base(room)
    {
        room.State.Value = GameState.CanSkipFlipPostCard;
        room.Sender.UpdateState(GameState.CanSkipFlipPostCard);
    }

    public override void Tick()
    {
        if (Application.platform == RuntimePlatform.Switch)
        {
            if (room.PlayersMatch.Any(el => el.ThisTickInput.KickDown))
            {
                room.RoomState = new RoomState_GameControlsDescription(room);
                return;
            }
        }
        else
        {
            if (room.PlayersMatch.Any(el => el.ThisTickInput.RollDown))
            {
                room.RoomState = new RoomState_GameControlsDescription(room);
                return;
            }
        }
    }
}
