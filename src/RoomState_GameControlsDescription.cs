/*
 * Shows the controls description for 1000 ms of accumulated tick time, then switches to
 * RoomState_CanSkipGameControlsDescription, where a player's button press moves on to revealing
 * the players.
 */
using UnityEngine;

public class RoomState_GameControlsDescription : RoomStateBase
{
    uint stateTimeCounterMS = 0;
    uint stateDurationMS = 1000;
    public RoomState_GameControlsDescription(LevelManagerServer room) : base(room)
    {
        room.State.Value = GameState.GameControlsDescription;
        room.Sender.UpdateState(GameState.GameControlsDescription);
    }

    public override void Tick()
    {
        stateTimeCounterMS += TimeData.TickRateMs;
        if (stateTimeCounterMS < stateDurationMS) return;

        room.RoomState = new RoomState_CanSkipGameControlsDescription(room);
    }
}
