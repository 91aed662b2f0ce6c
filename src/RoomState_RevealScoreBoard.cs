/*
 * Shows the RevealScoreBoard state for 3000 ms of accumulated tick time, then switches the room to
 * RoomState_ShowScore.
 */
using UnityEngine;

public class RoomState_RevealScoreBoard : RoomStateBase
{
    uint stateTimeCounterMS = 0;
    uint stateDurationMS = 3000;
    public RoomState_RevealScoreBoard(LevelManagerServer room) : base(room)
    {
        room.State.Value = GameState.RevealScoreBoard;
        room.Sender.UpdateState(GameState.RevealScoreBoard);
    }

    public override void Tick()
    {
        stateTimeCounterMS += TimeData.TickRateMs;
        if (stateTimeCounterMS < stateDurationMS) return;

        room.RoomState = new RoomState_ShowScore(room);
    }
}
