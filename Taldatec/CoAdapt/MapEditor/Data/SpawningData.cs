/*
 * Asset describing one buildable element: its cost data, preview and final prefabs, the collision
 * layers, the area tags it may stand on, and two flags.
 */
using Taldatec.CoAdapt.Data;
using Taldatec.CoAdapt.Data.Costs;
using UnityEngine;

namespace Taldatec.CoAdapt.MapEditor.Data
{
    [CreateAssetMenu(fileName = "SpawningData", menuName = "ScriptableObjects/SpawningData")]
    public class SpawningData : ScriptableObject
    {
        public ElementData data;
        public GameObject previewPrefab;
        public GameObject TargetPrefab;
        public LayerMask collisionMask;
        public string[] AllowedTags;

        public bool isHole;
        public bool isArea;
    }
}
