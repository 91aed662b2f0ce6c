using System;
using UnityEngine;

namespace DralaLio.Config.Settings
{
    /// <summary>
    /// A player's colours.
    /// </summary>
    [Serializable]
    public class ColorPalette
    {
        public Color mainBodyColor = Color.white;
    }
}
