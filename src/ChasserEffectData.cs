/*
 * Adds nothing to EffectData; it gives this effect its own asset type.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "ChasserEffectData", menuName = "DralaLio/Effect/ChasserEffect_Data")]
public class ChasserEffectData : EffectData
{

}
