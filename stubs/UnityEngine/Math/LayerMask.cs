// Stand-in for UnityEngine.LayerMask (Unity engine): a bit mask of layers, with the layer-name
// table that EngineLoop.DefineLayer fills (Unity's built-in layers are predefined).
using System;

namespace UnityEngine
{
    [Serializable]
    public struct LayerMask
    {
        private static readonly string[] names = new string[32];

        static LayerMask()
        {
            names[0] = "Default";
            names[1] = "TransparentFX";
            names[2] = "Ignore Raycast";
            names[4] = "Water";
            names[5] = "UI";
        }

        private int m_Mask;

        public int value
        {
            get => m_Mask;
            set => m_Mask = value;
        }

        public static implicit operator int(LayerMask mask) => mask.m_Mask;

        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

        internal static void SetLayerName(int layer, string name) => names[layer] = name;

        public static int NameToLayer(string layerName)
        {
            for (int i = 0; i < 32; i++)
                if (names[i] != null && names[i] == layerName) return i;
            return -1;
        }
    }
}
