/*
 * Adds nothing to EffectData; it exists only as this effect's own asset type.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "StunEffectData", menuName = "DralaLio/Effect/StunEffect_Data")]
public class StunEffectData : EffectData
{

}
