/*
 * Publishes RandomMatch to the room and clients, lets one second of tick time pass, then moves the
 * room to the mode vote.
 */
using UnityEngine;


public class RoomState_RandomMatch : RoomStateBase
{
    uint stateDurationMS = 1000;
    uint stateTimeCounterMS;

    public RoomState_RandomMatch(LevelManagerServer room) : base(room)
    {
        room.State.Value = GameState.RandomMatch;
        room.Sender.UpdateState(GameState.RandomMatch);
    }

    public override void Tick()
    {
        stateTimeCounterMS += TimeData.TickRateMs;
        if (stateTimeCounterMS < stateDurationMS)
            return;

        room.RoomState = new RoomState_ModeVote(room);
    }
}
