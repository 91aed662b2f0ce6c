using UnityEngine;

/// <summary>
/// Adds nothing to EffectData; it gives this effect data its own asset type.
/// </summary>
[CreateAssetMenu(fileName = "FireEffectData", menuName = "DralaLio/Effect/FireEffect_Data")]
public class FireEffectData : EffectData
{
}
