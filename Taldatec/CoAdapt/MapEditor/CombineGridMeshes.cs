/*
 * Merges every mesh filter under the given ground root, inactive children included, into one new
 * mesh that this object's own mesh filter shows, so the grid overlay is drawn as a single mesh.
 */
using UnityEngine;

namespace Taldatec.CoAdapt.MapEditor
{
    /// <summary>
    /// The building grid drawn over the ground: one mesh made of all the ground's chunks.
    /// </summary>
    [RequireComponent(typeof(MeshFilter))]
    public class CombineGridMeshes : MonoBehaviour
    {
        public void SetupBuildingGrid(Transform surfaceSolid)
        {
            MeshFilter[] chunks = surfaceSolid.GetComponentsInChildren<MeshFilter>(true);
            CombineInstance[] combine = new CombineInstance[chunks.Length];
            for (int i = 0; i < chunks.Length; i++)
            {
                combine[i].mesh = chunks[i].sharedMesh;
                // Chunk-to-world and then world-to-this-object, so each chunk keeps its place in
                // the scene once drawn under this object's transform.
                combine[i].transform = transform.worldToLocalMatrix * chunks[i].transform.localToWorldMatrix;
            }

            Mesh grid = new Mesh();
            grid.name = "Building Grid";
            grid.CombineMeshes(combine);
            GetComponent<MeshFilter>().sharedMesh = grid;
        }
    }
}
