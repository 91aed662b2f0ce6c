using System.Collections.Generic;

/// <summary>
/// Byte ids in use: Take hands out the lowest free one (255 is never given: it means "none" to
/// clients), Release frees one for reuse. BallIdGenerator and PickabaleIdGenerator each keep one.
/// </summary>
public class ByteIdPool
{
    private readonly HashSet<byte> usedIds = new HashSet<byte>();
    private readonly string kind;

    public ByteIdPool(string kind)
    {
        this.kind = kind;
    }

    public byte Take()
    {
        for (int id = 0; id < byte.MaxValue; id++)
        {
            if (usedIds.Add((byte)id))
            {
                return (byte)id;
            }
        }
        throw new System.InvalidOperationException("No free " + kind + " id");
    }

    public void Release(byte id)
    {
        usedIds.Remove(id);
    }

    public void Clear()
    {
        usedIds.Clear();
    }
}
