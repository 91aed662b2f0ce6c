using UnityEngine;

namespace DralaLio.Modifiers
{
    /// <summary>
    /// Modifier data of the hot potato carried by a ball (HotPotatoModifier).
    /// </summary>
    [CreateAssetMenu(fileName = "HotPotatoModifierData", menuName = "DralaLio/Modifiers/HotPotatoModifierData")]
    public class HotPotatoModifierData : ModifierData
    {
    }
}
