/*
 * Ends the round in two timed steps. 250 ms after entry it runs the room's end-game logic once and
 * restarts the counter. 2000 ms after that it raises EndOfRound and calls GameManager.EndOfRound,
 * once each, so the round ends 2250 ms after entry in all.
 */
using UnityEngine;

public class RoomState_Finished : RoomStateBase
{
    uint stateTimeCounterMS = 0;
    bool playerDisableState = false;
    bool gameOverState = false;
    public RoomState_Finished(LevelManagerServer room) : base(room)
    {
        room.State.Value = GameState.Finished;
        room.Sender.UpdateState(GameState.Finished);
    }

    public override void Tick()
    {
        stateTimeCounterMS += TimeData.TickRateMs;

        if (!playerDisableState && stateTimeCounterMS >= 250)
        {
            room.EndGameLogic();
            playerDisableState = true;
            stateTimeCounterMS = 0;
        }

        if (!gameOverState && stateTimeCounterMS >= 2000)
        {
            gameOverState = true;
            DralaLioEvent.Trigger(DralaLioEventTypes.EndOfRound);
            SingletonMB<GameManager>.Instance.EndOfRound();
        }
    }
}
