/*
 * Maps modifier data types to component types for AddComponent; any other value gives null, which
 * AddModifier skips.
 */
using System;
using UnityEngine;


namespace DralaLio.Modifiers
{
    public static class ModifierFactory
    {
        public static Type GetModifierType(ModifierDataType type)
        {
            switch (type)
            {
                case ModifierDataType.HotPotato:
                    return typeof(HotPotatoModifier);
                case ModifierDataType.HotPotatoPlayer:
                    return typeof(HotPotatoPlayerModifier);
                default:
                    return null;
            }
        }
    }
}
