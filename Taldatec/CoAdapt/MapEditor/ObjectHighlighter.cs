/*
 * Shows an outline around a chosen object by copying its shape into a dedicated outline mesh
 * object and switching outlining on in the camera controller. An object with a MeshCollider lends
 * its collider mesh and transform. Otherwise its child meshes are merged into one world-space mesh
 * held here, which is destroyed when it is replaced.
 */
using UnityEngine;
using Taldatec.CoAdapt.Camera;
using Taldatec.CoAdapt.Extensions;

namespace Taldatec.CoAdapt.MapEditor
{
    public class ObjectHighlighter : MonoBehaviour
    {
        [SerializeField] private MeshFilter _outlineObjectMeshFilter;
        [SerializeField] private CameraController _cameraController;
        [SerializeField] private OutlineRenderer _outlineRenderer;

        private Mesh _combinedMesh;

        public void OutlineObject(GameObject objectToHighlight)
        {
            if (objectToHighlight.TryGetComponent(out MeshCollider collider))
            {
                _outlineObjectMeshFilter.mesh = collider.sharedMesh;
                _outlineObjectMeshFilter.transform.CopyTransform(objectToHighlight.transform);
            }
            else
            {
                // Only the mesh this component created is destroyed; collider meshes are shared
                // and are never freed here.
                Destroy(_combinedMesh);
                _outlineObjectMeshFilter.mesh = _combinedMesh = CombineMeshes(objectToHighlight.GetComponentsInChildren<MeshFilter>());
                // The combined vertices are already in world space, so the outline object sits at
                // the identity transform.
                _outlineObjectMeshFilter.transform.ResetTransform();
            }

            _outlineObjectMeshFilter.gameObject.SetActive(true);
            _cameraController.SetOutlineEnabled(true);
        }

        public void DisableOutline()
        {
            if (_outlineObjectMeshFilter != null)
            {
                _outlineObjectMeshFilter.gameObject.SetActive(false);
            }
            _cameraController.SetOutlineEnabled(false);
        }

        /// <summary>
        /// Re-enables the outline with whatever mesh was assigned last, without taking a new
        /// target.
        /// </summary>
        public void ForceLastEnabled()
        {
            _outlineObjectMeshFilter.gameObject.SetActive(true);
            _cameraController.SetOutlineEnabled(true);
        }

        public void SetOutlineColor(OutlineRenderer.OutlineColor color)
        {
            _outlineRenderer.SetColor(color);
        }

        private Mesh CombineMeshes(MeshFilter[] filters)
        {
            CombineInstance[] combineInstances = new CombineInstance[filters.Length];

            for (int i = 0; i < filters.Length; i++)
            {
                combineInstances[i].mesh = filters[i].sharedMesh;
                // localToWorldMatrix bakes each child's world placement into the merged mesh.
                combineInstances[i].transform = filters[i].transform.localToWorldMatrix;
            }

            Mesh mesh = new Mesh();
            mesh.CombineMeshes(combineInstances);
            return mesh;
        }
    }
}
