/*
 * Sets and broadcasts the CanFlipPostCard state, then on any tick where a player presses KickDown
 * on Switch or RollDown on other platforms, moves the room to RoomState_PostCardFlipped. One
 * player's press this tick is enough.
 */
using System.Linq;
using UnityEngine;

public class RoomState_CanFlipPostCard : RoomStateBase
{
    public RoomState_CanFlipPostCard(LevelManagerServer room) : base(room)
    {
        room.State.Value = GameState.CanFlipPostCard;
        room.Sender.UpdateState(GameState.CanFlipPostCard);
    }

    public override void Tick()
    {
        if (Application.platform == RuntimePlatform.Switch)
        {
            if (room.PlayersMatch.Any(el => el.ThisTickInput.KickDown))
            {
                room.RoomState = new RoomState_PostCardFlipped(room);
                return;
            }
        }
        else
        {
            if (room.PlayersMatch.Any(el => el.ThisTickInput.RollDown))
            {
                room.RoomState = new RoomState_PostCardFlipped(room);
                return;
            }
        }
    }
}
