/*
 * Builds a new mesh from the original triangles plus copies with reversed winding, so faces show
 * from both sides. Only vertices and triangles are copied.
 */
using UnityEngine;
using System.Linq;
namespace Taldatec.CoAdapt.Extensions
{
    public static class MeshExtension
    {
        public static Mesh MakeDoubleSided(this Mesh mesh)
        {
            Mesh newMesh = new Mesh();

            int[] oldIndices = mesh.triangles;
            int[] newIndicesBack = new int[oldIndices.Length];
            System.Array.Copy(oldIndices, newIndicesBack, oldIndices.Length);
            // Reversing the whole array flips each triangle's winding, so (0,1,2) becomes (2,1,0).
            System.Array.Reverse(newIndicesBack);

            var newIndices = oldIndices.Concat(newIndicesBack).ToArray();

            newMesh.vertices = mesh.vertices;
            newMesh.triangles = newIndices;

            newMesh.RecalculateBounds();

            return newMesh;
        }
    }
}
