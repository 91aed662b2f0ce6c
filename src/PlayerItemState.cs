/// <summary>
/// A player's state in a snapshot. A value type, so each snapshot keeps its own copy.
/// </summary>
public struct PlayerItemState
{
    public float PositionX;
    public float PositionY;
    public float PositionZ;

    public float RotationX;
    public float RotationY;
    public float RotationZ;

    public float Scale;

    public float VelocityX;
    public float VelocityY;
    public float VelocityZ;

    public byte PlayerState;
    public byte SpeedState;
    public bool IsAlive;

    public PlayerKickState PlayerKickState;

    /// <summary>
    /// One bit per active PlayerEffect.
    /// </summary>
    public byte Effects;
}
