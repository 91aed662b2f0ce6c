/*
 * Broadcasts the CanSkipScreen state, then after 3000 ms of accumulated tick time moves on to
 * RoomState_CanSkipDescription, which waits for a player's button press.
 */
using UnityEngine;

public class RoomState_DescriptionScreen : RoomStateBase
{
    uint stateTimeCounterMS = 0;
    uint stateDurationMS = 3000;
    public RoomState_DescriptionScreen(LevelManagerServer room) : base(room)
    {
        room.State.Value = GameState.CanSkipScreen;
        room.Sender.UpdateState(GameState.CanSkipScreen);
    }

    public override void Tick()
    {
        stateTimeCounterMS += TimeData.TickRateMs;
        if (stateTimeCounterMS < stateDurationMS) return;

        room.RoomState = new RoomState_CanSkipDescription(room);
    }
}
