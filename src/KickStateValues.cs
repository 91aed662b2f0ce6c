/// <summary>
/// Phase of a kick in PlayerKick, sent to clients as a byte in PlayerKickState.
/// </summary>
public enum KickStateValues
{
    none,
    moveForward,
    moveToTargetBall,
    aim,
    shoot,
    pushBack
}
