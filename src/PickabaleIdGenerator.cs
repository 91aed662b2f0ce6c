/// <summary>
/// Hands out pickable ids. The pickables manager keys every pickable by its id, so an id is unique
/// among all pickables whatever their type, until Reset.
/// </summary>
public static class PickabaleIdGenerator
{
    private static readonly ByteIdPool ids = new ByteIdPool("pickable");

    /// <summary>
    /// The lowest free id, for a new pickable of the given type.
    /// </summary>
    public static byte GetId(PickabaleType type)
    {
        return ids.Take();
    }

    public static void Reset()
    {
        ids.Clear();
    }
}
