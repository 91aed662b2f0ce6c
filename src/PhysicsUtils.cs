using UnityEngine;

public static class PhysicsUtils
{
    /// <summary>
    /// True when the layer's bit is set in the mask.
    /// </summary>
    public static bool LayerInMask(LayerMask mask, int layer)
    {
        return (mask.value & (1 << layer)) != 0;
    }
}
