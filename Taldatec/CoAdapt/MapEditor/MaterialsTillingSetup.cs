/*
 * Holds a serialized material array set in the inspector, with a setup method taking
 * two-dimensional sizes.
 */
using UnityEngine;

namespace Taldatec.CoAdapt.MapEditor
{
    public class MaterialsTillingSetup : MonoBehaviour
    {
        [SerializeField] private Material[] _materials;

        public void SetupMaterials(Vector2 dimensions)
        {

        }
    }
}
