/// <summary>
/// Distinguishes the first contact of a collision from contact that continues.
/// </summary>
public enum CollisionType
{
	CollisionEnter,
	CollisionStay
}
