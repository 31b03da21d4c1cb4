// Stand-in for UnityEngine.LayerMask (Unity is not available here): a bit per layer, and the layer names: Unity's
// built-in ones and the project's own, which the Launcher registers (Unity reads them from the project's settings).
using System;

namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity, RegisterLayer exists only here.
    /// </summary>
    [Serializable]
    public struct LayerMask
    {
        private static readonly string[] Names = new string[32];

        [SerializeField] private int m_Mask;

        static LayerMask()
        {
            Names[0] = "Default";
            Names[1] = "TransparentFX";
            Names[2] = "Ignore Raycast";
            Names[4] = "Water";
            Names[5] = "UI";
        }

        /// <summary>Names one of the project's layers (8..31 in Unity; 6 and 7 are free too).</summary>
        public static void RegisterLayer(int layer, string layerName) => Names[layer] = layerName;

        public static implicit operator int(LayerMask mask) => mask.m_Mask;

        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

        public static int NameToLayer(string layerName) => string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(Names, layerName);

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string name in layerNames)
            {
                int layer = NameToLayer(name);
                if (layer >= 0)
                {
                    mask |= 1 << layer;
                }
            }
            return mask;
        }
    }
}
