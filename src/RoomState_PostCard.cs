using UnityEngine;


/// <summary>
/// Holds the post card for 1000 ms, then allows it to be flipped.
/// </summary>
public class RoomState_PostCard : RoomStateBase
{
    uint stateTimeCounterMS = 0;
    uint stateDurationMS = 1000;
    public RoomState_PostCard(LevelManagerServer room) : base(room)
    {
        room.State.Value = GameState.PostCard;
        room.Sender.UpdateState(GameState.PostCard);
    }

    public override void Tick()
    {
        // Elapsed time is accumulated in fixed tick steps, so the wait rounds up to whole ticks.
        stateTimeCounterMS += TimeData.TickRateMs;
        if (stateTimeCounterMS < stateDurationMS) return;

        room.RoomState = new RoomState_CanFlipPostCard(room);
    }
}
