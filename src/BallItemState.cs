/// <summary>
/// A ball's state in a snapshot.
/// </summary>
public struct BallItemState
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

    public byte SpeedState;

    /// <summary>
    /// Owning player id, 255 for none.
    /// </summary>
    public byte Owner;
}
