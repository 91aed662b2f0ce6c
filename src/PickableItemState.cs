/// <summary>
/// A pickable object's state in a snapshot.
/// </summary>
public struct PickableItemState
{
    public float PositionX;
    public float PositionY;
    public float PositionZ;

    public float RotationX;
    public float RotationY;
    public float RotationZ;
}
