// Stand-in for UnityEngine's LayerMask (Unity 6 engine API): only the members the game calls, plus a host hook.
using System;

namespace UnityEngine
{
    /// <summary>
    /// A bit mask of layers (bit n is layer n), converting to and from int. Layer names come from
    /// a table the host fills with SetLayerName, starting with the engine's built-in ones.
    /// </summary>
    public struct LayerMask : IEquatable<LayerMask>
    {
        private const int LayerCount = 32;

        private static readonly string[] LayerNames = CreateDefaultLayerNames();

        private int m_Mask;

        public int value
        {
            get => m_Mask;
            set => m_Mask = value;
        }

        public static implicit operator int(LayerMask mask)
        {
            return mask.m_Mask;
        }

        public static implicit operator LayerMask(int intVal)
        {
            LayerMask mask;
            mask.m_Mask = intVal;
            return mask;
        }

        /// <summary>Host hook: names layer (0..31) as a project's tag manager would; null or "" clears it.</summary>
        public static void SetLayerName(int layer, string name)
        {
            if (layer < 0 || layer >= LayerCount)
            {
                throw new ArgumentOutOfRangeException(nameof(layer), "Layer must be between 0 and 31.");
            }

            LayerNames[layer] = name ?? string.Empty;
        }

        /// <summary>The layer's name, or "" when it has none or is out of range.</summary>
        public static string LayerToName(int layer)
        {
            if (layer < 0 || layer >= LayerCount)
            {
                return string.Empty;
            }

            return LayerNames[layer];
        }

        /// <summary>The index of the named layer, or -1 when no layer has that name.</summary>
        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName))
            {
                return -1;
            }

            for (int layer = 0; layer < LayerCount; layer++)
            {
                if (LayerNames[layer] == layerName)
                {
                    return layer;
                }
            }

            return -1;
        }

        /// <summary>The mask of the named layers; unknown names are skipped.</summary>
        public static int GetMask(params string[] layerNames)
        {
            if (layerNames == null)
            {
                throw new ArgumentNullException(nameof(layerNames));
            }

            int mask = 0;
            foreach (string name in layerNames)
            {
                int layer = NameToLayer(name);
                if (layer != -1)
                {
                    mask |= 1 << layer;
                }
            }

            return mask;
        }

        public bool Equals(LayerMask other)
        {
            return m_Mask == other.m_Mask;
        }

        public override bool Equals(object other)
        {
            return other is LayerMask mask && Equals(mask);
        }

        public override int GetHashCode()
        {
            return m_Mask.GetHashCode();
        }

        private static string[] CreateDefaultLayerNames()
        {
            string[] names = new string[LayerCount];
            for (int layer = 0; layer < LayerCount; layer++)
            {
                names[layer] = string.Empty;
            }

            names[0] = "Default";
            names[1] = "TransparentFX";
            names[2] = "Ignore Raycast";
            names[4] = "Water";
            names[5] = "UI";
            return names;
        }
    }
}
