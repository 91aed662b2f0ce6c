/// <summary>
/// Hands out ball ids. The level manager keys every ball by its id, so an id is unique among the
/// balls on stage whatever their type; it is reused once the ball is removed.
/// </summary>
public static class BallIdGenerator
{
    private static readonly ByteIdPool ids = new ByteIdPool("ball");

    /// <summary>
    /// The lowest free id, for a new ball of the given type.
    /// </summary>
    public static byte GetBallId(PreSpawnBallType type)
    {
        return ids.Take();
    }

    /// <summary>
    /// Frees the id of a removed ball of the given type.
    /// </summary>
    public static void RemoveBallId(PreSpawnBallType type, byte id)
    {
        ids.Release(id);
    }

    public static void Reset()
    {
        ids.Clear();
    }
}
