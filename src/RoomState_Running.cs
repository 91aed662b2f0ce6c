using UnityEngine;

/// <summary>
/// Gameplay starts on entry. room.StartGame runs before clients are told the state is Running.
/// </summary>
public class RoomState_Running : RoomStateBase
{
    uint stateTimeCounterMS = 0;

    public RoomState_Running(LevelManagerServer room) : base(room)
    {
        room.State.Value = GameState.Running;
        room.StartGame();
        room.Sender.UpdateState(GameState.Running);
    }

    /// <summary>
    /// The mode's clock: TimeOut once gameDuration has been played, then GameEndAnnouncementStart
    /// once the extra time after it has run out too. A mode without a duration plays without a
    /// time limit.
    /// </summary>
    public override void Tick()
    {
        if (room.GameModeData.gameDuration <= 0)
            return;

        uint timeOutMS = (uint)(room.GameModeData.gameDuration * 1000);
        uint extraTimeOutMS = timeOutMS + (uint)(room.GameModeData.extraTimeDuration * 1000);
        uint previousMS = stateTimeCounterMS;
        stateTimeCounterMS += TimeData.TickRateMs;

        if (previousMS < timeOutMS && stateTimeCounterMS >= timeOutMS)
            DralaLioEvent.Trigger(DralaLioEventTypes.TimeOut);
        if (previousMS < extraTimeOutMS && stateTimeCounterMS >= extraTimeOutMS)
            DralaLioEvent.Trigger(DralaLioEventTypes.GameEndAnnouncementStart);
    }
}
