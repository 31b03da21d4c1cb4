// Stand-in for DynamicMeshCutter's MeshCreation (an Asset Store library not served here): makes a GameObject for
// each part of a cut, a copy of the target's root with the part's mesh.
using System.Collections.Generic;
using UnityEngine;

namespace DynamicMeshCutter
{
    public class MeshCreationData
    {
        public MeshTarget[] CreatedTargets;
    }

    public static class MeshCreation
    {
        /// <summary>For each of info.CreatedMeshes: a new holder object at the world origin, under it a copy of the
        /// target's root (all its components, posed as the root) whose target object gets the part's mesh. The copied
        /// colliders are dropped; a MeshCollider of the part is added where CreateMeshCollider says so for its side.
        /// The material is given to a renderer that has none; uvMapMode maps cut faces, which are not capped here.
        /// The original is left to the caller.</summary>
        public static MeshCreationData CreateObjects(Info info, Material material, int uvMapMode)
        {
            MeshTarget target = info.MeshTarget;
            GameObject root = target.GameobjectRoot != null ? target.GameobjectRoot : target.gameObject;
            var path = new List<int>();
            for (Transform t = target.transform; t != root.transform; t = t.parent)
            {
                path.Insert(0, t.GetSiblingIndex());
            }
            var created = new MeshTarget[info.CreatedMeshes.Length];
            for (int i = 0; i < created.Length; i++)
            {
                VirtualMesh part = info.CreatedMeshes[i];
                var holder = new GameObject(root.name + " part " + i);
                GameObject copy = Object.Instantiate(root, holder.transform, false);
                copy.name = root.name;
                copy.transform.SetPositionAndRotation(root.transform.position, root.transform.rotation);
                copy.transform.localScale = root.transform.lossyScale;
                Transform partTransform = copy.transform;
                foreach (int index in path)
                {
                    partTransform = partTransform.GetChild(index);
                }
                GameObject partObject = partTransform.gameObject;

                Vector3[] vertices = (Vector3[])part.Vertices.Clone();
                if (target.ApplyTranslation && vertices.Length > 0)
                {
                    var bounds = new Bounds(vertices[0], Vector3.zero);
                    foreach (Vector3 v in vertices)
                    {
                        bounds.Encapsulate(v);
                    }
                    partTransform.position = partTransform.TransformPoint(bounds.center);
                    for (int v = 0; v < vertices.Length; v++)
                    {
                        vertices[v] -= bounds.center;
                    }
                }
                var mesh = new Mesh { name = root.name + " part", vertices = vertices, uv = part.UVs, normals = part.Normals, triangles = part.Triangles };
                if (part.Normals.Length != vertices.Length)
                {
                    mesh.RecalculateNormals();
                }

                MeshFilter filter = partObject.GetComponent<MeshFilter>() ?? partObject.AddComponent<MeshFilter>();
                filter.sharedMesh = mesh;
                MeshRenderer renderer = partObject.GetComponent<MeshRenderer>() ?? partObject.AddComponent<MeshRenderer>();
                if (renderer.sharedMaterial == null)
                {
                    renderer.sharedMaterial = material;
                }
                foreach (Collider collider in partObject.GetComponents<Collider>())
                {
                    Object.DestroyImmediate(collider);
                }
                bool[] colliders = target.CreateMeshCollider;
                if (colliders != null && part.Side < colliders.Length && colliders[part.Side])
                {
                    partObject.AddComponent<MeshCollider>().sharedMesh = mesh;
                }
                created[i] = partObject.GetComponent<MeshTarget>();
            }
            return new MeshCreationData { CreatedTargets = created };
        }
    }
}
