// Stand-in for UnityEngine.LayerMask (Unity is absent): a 32-bit layer mask with a layer-name table the host can fill.

namespace UnityEngine
{
    public struct LayerMask
    {
        private static readonly string[] s_layerNames = NewNameTable();

        [SerializeField]
        private int m_Mask;

        private static string[] NewNameTable()
        {
            string[] names = new string[32];
            for (int i = 0; i < names.Length; i++)
            {
                names[i] = "";
            }
            names[0] = "Default";
            names[1] = "TransparentFX";
            names[2] = "Ignore Raycast";
            names[4] = "Water";
            names[5] = "UI";
            return names;
        }

        public int value
        {
            get { return m_Mask; }
            set { m_Mask = value; }
        }

        public static implicit operator int(LayerMask mask)
        {
            return mask.m_Mask;
        }

        public static implicit operator LayerMask(int intVal)
        {
            LayerMask mask = new LayerMask();
            mask.m_Mask = intVal;
            return mask;
        }

        /// <summary>Host side: names a layer (0..31), as the project's tag manager does; an empty name clears it.</summary>
        public static void SetLayerName(int layer, string layerName)
        {
            s_layerNames[layer] = layerName ?? "";
        }

        /// <summary>The layer's name, or "" when the layer has none.</summary>
        public static string LayerToName(int layer)
        {
            return layer >= 0 && layer < s_layerNames.Length ? s_layerNames[layer] : "";
        }

        /// <summary>The layer with that name, or -1.</summary>
        public static int NameToLayer(string layerName)
        {
            for (int i = 0; i < s_layerNames.Length; i++)
            {
                if (s_layerNames[i].Length > 0 && s_layerNames[i] == layerName)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>The mask of the named layers (unknown names add nothing).</summary>
        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string layerName in layerNames ?? new string[0])
            {
                int layer = NameToLayer(layerName);
                if (layer >= 0)
                {
                    mask |= 1 << layer;
                }
            }
            return mask;
        }
    }
}
