using UnityEngine;

/// <summary>
/// One tick of a player's controller input. The Down and Up flags are the press and release edges
/// of that tick; Kick and Roll are the held buttons.
/// </summary>
public struct TickInput
{
    public float MoveX;
    public float MoveY;
    public Vector2 Move;

    public bool KickDown;
    public bool Kick;
    public bool KickUp;

    public bool RollDown;
    public bool Roll;
    public bool RollUp;

    public bool ThirdDown;
}
