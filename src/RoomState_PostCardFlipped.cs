using UnityEngine;

/// <summary>
/// Gives the flip 1000 ms before skipping is allowed, so an early press does not skip it.
/// </summary>
public class RoomState_PostCardFlipped : RoomStateBase
{
    uint stateTimeCounterMS = 0;
    uint stateDurationMS = 1000;
    public RoomState_PostCardFlipped(LevelManagerServer room) : base(room)
    {
        room.State.Value = GameState.PostCardFlipped;
        room.Sender.UpdateState(GameState.PostCardFlipped);
    }

    public override void Tick()
    {
        stateTimeCounterMS += TimeData.TickRateMs;
        if (stateTimeCounterMS < stateDurationMS) return;

        room.RoomState = new RoomState_CanSkipFlipedPostCard(room);
    }
}
