/*
 * Holds the Countdown state for 1400 ms of accumulated tick time, then starts play by switching to
 * RoomState_Running; with a 20 ms tick that takes 70 ticks.
 */
using UnityEngine;

public class RoomState_Countdown : RoomStateBase
{
    uint stateTimeCounterMS = 0;
    uint stateDurationMS = 1400;
    public RoomState_Countdown(LevelManagerServer room) : base(room)
    {
        room.State.Value = GameState.Countdown;
        room.Sender.UpdateState(GameState.Countdown);

    }

    public override void Tick()
    {
        stateTimeCounterMS += TimeData.TickRateMs;
        if (stateTimeCounterMS < stateDurationMS) return;

        room.RoomState = new RoomState_Running(room);
    }
}
