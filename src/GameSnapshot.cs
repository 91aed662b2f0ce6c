using System.Collections.Generic;

/// <summary>
/// The world as it stands after one tick: every player, ball and pickable state by id.
/// </summary>
public class GameSnapshot
{
    public uint TickId { get; set; }

    public Dictionary<byte, PlayerItemState> Players = new Dictionary<byte, PlayerItemState>();
    public Dictionary<byte, BallItemState> Balls = new Dictionary<byte, BallItemState>();
    public Dictionary<byte, PickableItemState> Pickables = new Dictionary<byte, PickableItemState>();

    public void AddPlayerState(byte playerId, PlayerItemState state)
    {
        Players[playerId] = state;
    }

    public void AddBallState(byte ballId, BallItemState state)
    {
        Balls[ballId] = state;
    }

    public void AddPickableState(byte pickableId, PickableItemState state)
    {
        Pickables[pickableId] = state;
    }
}
