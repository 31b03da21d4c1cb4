/*
 * Tints a placement preview's mesh green when it is available and red when not. Reading material
 * gives this renderer its own material copy.
 */
using UnityEngine;
using Taldatec.CoAdapt.Extensions;

namespace Taldatec.CoAdapt.MapEditor
{
    public class ObjectPreview : MonoBehaviour
    {
        [SerializeField] private MeshRenderer _meshRenderer;

        public void SetAvailable(bool isAvailable)
        {
            _meshRenderer.material.color = isAvailable ? ColorExtension.hollowGreen : ColorExtension.hollowRed;
        }

        public void SetupRenderer()
        {
            _meshRenderer = GetComponent<MeshRenderer>();
        }

    }
}
