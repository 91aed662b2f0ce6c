using System.Collections.Generic;

/// <summary>
/// Hands out ball ids. The level manager keys every ball by its id, so an id is unique among the
/// balls on stage whatever their type; it is reused once the ball is removed. 255 is never given:
/// it means "no ball" to clients.
/// </summary>
public static class BallIdGenerator
{
    private static readonly HashSet<byte> usedIds = new HashSet<byte>();

    /// <summary>
    /// The lowest free id, for a new ball of the given type.
    /// </summary>
    public static byte GetBallId(PreSpawnBallType type)
    {
        for (int id = 0; id < byte.MaxValue; id++)
        {
            if (usedIds.Add((byte)id))
            {
                return (byte)id;
            }
        }
        throw new System.InvalidOperationException("No free ball id");
    }

    /// <summary>
    /// Frees the id of a removed ball of the given type.
    /// </summary>
    public static void RemoveBallId(PreSpawnBallType type, byte id)
    {
        usedIds.Remove(id);
    }

    public static void Reset()
    {
        usedIds.Clear();
    }
}
