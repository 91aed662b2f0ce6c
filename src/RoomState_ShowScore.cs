/*
 * On construction, marks the room as showing scores, sends that state and the computed round
 * scores to clients, then waits about ten seconds of ticks before moving the room to the next
 * round.
 */
using System.Collections.Generic;
public class RoomState_ShowScore : RoomStateBase
{
    private GameManager gameManager;
    private uint stateTimeCounterMS = 0;
    private uint stateDurationMS = 10000; // In milliseconds
    public RoomState_ShowScore(LevelManagerServer room) : base(room)
    {
        gameManager = SingletonMB<GameManager>.Instance;

        room.State.Value = GameState.ShowScore;
        room.Sender.UpdateState(GameState.ShowScore);
        Dictionary<byte, int> scoreDic = gameManager.ComputeEndOfRound();
        room.Sender.UpdateScore(scoreDic, UpdateScoreEventType.RoundScore);
    }
    public override void Tick()
    {
        // Time is counted in ticks rather than wall clock, so at 50 ms per tick the state would
        // end after 200 ticks.
        stateTimeCounterMS += TimeData.TickRateMs;
        if (stateTimeCounterMS < stateDurationMS) return;

        room.SetRoomState_NextRound();
    }
}
