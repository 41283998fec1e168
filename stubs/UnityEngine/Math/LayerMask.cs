// Stand-in for Unity's LayerMask (UnityEngine): a 32-bit layer bitmask plus a settable table of the 32 layer names.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct LayerMask
    {
        private int m_Mask;

        private static readonly string[] s_LayerNames = CreateDefaultNames();

        private static string[] CreateDefaultNames()
        {
            string[] names = new string[32];
            for (int i = 0; i < names.Length; i++) names[i] = string.Empty;
            names[0] = "Default";
            names[1] = "TransparentFX";
            names[2] = "Ignore Raycast";
            names[4] = "Water";
            names[5] = "UI";
            return names;
        }

        public int value
        {
            get => m_Mask;
            set => m_Mask = value;
        }

        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) { LayerMask m; m.m_Mask = intVal; return m; }

        /// <summary>Host hook: names a layer (0..31), as the project's tag manager would. Null/empty clears it.</summary>
        public static void SetLayerName(int layer, string name)
        {
            if (layer < 0 || layer > 31) throw new ArgumentOutOfRangeException(nameof(layer), "Layer index must be 0..31.");
            lock (s_LayerNames) s_LayerNames[layer] = name ?? string.Empty;
        }

        /// <summary>The index of the named layer, or -1 if no layer has that name.</summary>
        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            lock (s_LayerNames)
            {
                for (int i = 0; i < s_LayerNames.Length; i++)
                    if (s_LayerNames[i] == layerName) return i;
            }
            return -1;
        }

        /// <summary>A mask with the bits of every named layer set; unknown names are ignored.</summary>
        public static int GetMask(params string[] layerNames)
        {
            if (layerNames == null) throw new ArgumentNullException(nameof(layerNames));
            int mask = 0;
            foreach (string name in layerNames)
            {
                int layer = NameToLayer(name);
                if (layer != -1) mask |= 1 << layer;
            }
            return mask;
        }

        public override string ToString() => m_Mask.ToString();
    }
}
