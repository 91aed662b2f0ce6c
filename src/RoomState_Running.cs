using UnityEngine;

/// <summary>
/// Gameplay starts on entry. room.StartGame runs before clients are told the state is Running.
/// </summary>
public class RoomState_Running : RoomStateBase
{
    public RoomState_Running(LevelManagerServer room) : base(room)
    {
        room.State.Value = GameState.Running;
        room.StartGame();
        room.Sender.UpdateState(GameState.Running);
    }
}
