using UnityEngine;

/// <summary>
/// Adds nothing to EffectData; it exists as a separate asset type for this effect.
/// </summary>
[CreateAssetMenu(fileName = "FreezingEffectData", menuName = "DralaLio/Effect/FreezingEffect_Data")]
public class FreezingEffectData : EffectData
{

}
