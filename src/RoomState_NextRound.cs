/*
 * Publishes NextRound, waits one second of tick time, then replaces the room state with the next
 * step.
 */
using UnityEngine;


public class RoomState_NextRound : RoomStateBase
{
    uint stateDurationMS = 1000;
    uint stateTimeCounterMS;

    public RoomState_NextRound(LevelManagerServer room) : base(room)
    {
        room.State.Value = GameState.NextRound;
        room.Sender.UpdateState(GameState.NextRound);
    }

    public override void Tick()
    {
        stateTimeCounterMS += TimeData.TickRateMs;
        if (stateTimeCounterMS < stateDurationMS)
            return;

        // A finished game moves to a tie breaker when more than one player is returned for it,
        // otherwise to game over; an ongoing game moves to a random or fixed match according to
        // isRandom.
        if (GameManager.Instance.CheckIfGameIsOver())
        {
            if(GameManager.Instance.GetTieBreakerPlayers().Count>1)
                room.RoomState = new RoomState_TieBreaker(room);
            else
                room.RoomState = new RoomState_GameOver(room);
            return;
        }
        if (GameType.Instance.isRandom)
        {
            room.RoomState = new RoomState_RandomMatch(room);
            return;
        }
        room.RoomState = new RoomState_NonRandomMatch(room);
    }
}
