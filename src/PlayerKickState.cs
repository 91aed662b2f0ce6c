using UnityEngine;

/// <summary>
/// A player's kick as sent in the snapshot (PlayerKick.GetKickState).
/// </summary>
public struct PlayerKickState
{
    /// <summary>
    /// KickStateValues as a byte.
    /// </summary>
    public byte KickState;
    public Vector2 Direction;
    public bool HitHole;
    /// <summary>
    /// 0 for no target, 1 for a player, 2 for a ball.
    /// </summary>
    public byte TargetBallType;
    /// <summary>
    /// byte.MaxValue when there is no target.
    /// </summary>
    public byte TargetBallId;
}
