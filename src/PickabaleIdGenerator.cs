using System.Collections.Generic;

/// <summary>
/// Hands out pickable ids. The pickables manager keys every pickable by its id, so an id is unique
/// among all pickables whatever their type, until Reset.
/// </summary>
public static class PickabaleIdGenerator
{
    private static readonly HashSet<byte> usedIds = new HashSet<byte>();

    /// <summary>
    /// The lowest free id, for a new pickable of the given type.
    /// </summary>
    public static byte GetId(PickabaleType type)
    {
        for (int id = 0; id < byte.MaxValue; id++)
        {
            if (usedIds.Add((byte)id))
            {
                return (byte)id;
            }
        }
        throw new System.InvalidOperationException("No free pickable id");
    }

    public static void Reset()
    {
        usedIds.Clear();
    }
}
