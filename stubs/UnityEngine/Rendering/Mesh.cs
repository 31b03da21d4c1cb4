// Stand-in for UnityEngine.Mesh and CombineInstance (Unity is not available here): real vertex, triangle and
// uv data, normals and bounds computed from it, and meshes combined under their matrices.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct CombineInstance
    {
        public Mesh mesh;
        public int subMeshIndex;
        public Matrix4x4 transform;
    }

    public sealed class Mesh : Object
    {
        /// <summary>
        /// No index format is kept, so any vertex count works here, while a Unity mesh with the
        /// default 16-bit indices holds at most 65535 vertices.
        /// </summary>
        private Vector3[] _vertices = new Vector3[0];
        private Vector2[] _uv = new Vector2[0];
        private Vector3[] _normals = new Vector3[0];
        private List<int[]> _subMeshes = new List<int[]> { new int[0] };

        public Mesh()
        {
            name = "";
        }

        /// <summary>
        /// Unity resizes normals, uv and the other attributes to a new vertex count; this setter
        /// leaves them as they were.
        /// </summary>
        public Vector3[] vertices { get => (Vector3[])_vertices.Clone(); set => _vertices = (Vector3[])(value ?? new Vector3[0]).Clone(); }
        public Vector2[] uv { get => (Vector2[])_uv.Clone(); set => _uv = (Vector2[])(value ?? new Vector2[0]).Clone(); }
        public Vector3[] normals { get => (Vector3[])_normals.Clone(); set => _normals = (Vector3[])(value ?? new Vector3[0]).Clone(); }
        public int vertexCount => _vertices.Length;
        public Bounds bounds { get; set; }

        public int subMeshCount
        {
            get => _subMeshes.Count;
            set
            {
                while (_subMeshes.Count < value)
                {
                    _subMeshes.Add(new int[0]);
                }
                if (_subMeshes.Count > value)
                {
                    _subMeshes.RemoveRange(value, _subMeshes.Count - value);
                }
            }
        }

        public int[] triangles
        {
            get => _subMeshes.SelectMany(s => s).ToArray();
            set
            {
                // Indices are not checked against the vertex count here, unlike Unity.
                _subMeshes = new List<int[]> { (int[])(value ?? new int[0]).Clone() };
                RecalculateBounds();
            }
        }

        public void SetTriangles(int[] triangles, int submesh, bool calculateBounds = true)
        {
            // Unity rejects a submesh index past subMeshCount; this stub grows the submesh list to
            // fit it.
            subMeshCount = Mathf.Max(subMeshCount, submesh + 1);
            _subMeshes[submesh] = (int[])triangles.Clone();
            if (calculateBounds)
            {
                RecalculateBounds();
            }
        }

        public void RecalculateBounds()
        {
            if (_vertices.Length == 0)
            {
                bounds = default;
                return;
            }
            var b = new Bounds(_vertices[0], Vector3.zero);
            foreach (Vector3 v in _vertices)
            {
                b.Encapsulate(v);
            }
            bounds = b;
        }

        /// <summary>Area-weighted vertex normals from the triangles.</summary>
        public void RecalculateNormals()
        {
            var result = new Vector3[_vertices.Length];
            int[] tris = triangles;
            for (int i = 0; i + 2 < tris.Length; i += 3)
            {
                Vector3 a = _vertices[tris[i]], b = _vertices[tris[i + 1]], c = _vertices[tris[i + 2]];
                Vector3 n = Vector3.Cross(b - a, c - a);
                result[tris[i]] += n;
                result[tris[i + 1]] += n;
                result[tris[i + 2]] += n;
            }
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = result[i].normalized;
            }
            _normals = result;
        }

        /// <summary>Nothing reads tangents here (there is no renderer): they are left as they are.</summary>
        public void RecalculateTangents()
        {
        }

        /// <summary>
        /// Unity reorders the vertices and triangles here; this stub leaves them in place.
        /// </summary>
        public void Optimize()
        {
        }

        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes = true, bool useMatrices = true)
        {
            var verts = new List<Vector3>();
            var uvs = new List<Vector2>();
            var normals = new List<Vector3>();
            var subMeshes = new List<int[]>();
            foreach (CombineInstance instance in combine)
            {
                if (instance.mesh == null)
                {
                    continue;
                }
                int offset = verts.Count;
                Matrix4x4 m = instance.transform;
                verts.AddRange(useMatrices ? instance.mesh._vertices.Select(v => m.MultiplyPoint3x4(v)) : instance.mesh._vertices);
                uvs.AddRange(instance.mesh._uv.Length == instance.mesh._vertices.Length ? instance.mesh._uv : new Vector2[instance.mesh._vertices.Length]);
                normals.AddRange(instance.mesh._normals.Length != instance.mesh._vertices.Length ? new Vector3[instance.mesh._vertices.Length]
                    : useMatrices ? instance.mesh._normals.Select(n => m.MultiplyVector(n).normalized) : instance.mesh._normals);
                subMeshes.Add(instance.mesh._subMeshes[Mathf.Min(instance.subMeshIndex, instance.mesh._subMeshes.Count - 1)].Select(i => i + offset).ToArray());
            }
            _vertices = verts.ToArray();
            _uv = uvs.ToArray();
            _normals = normals.ToArray();
            _subMeshes = mergeSubMeshes ? new List<int[]> { subMeshes.SelectMany(s => s).ToArray() } : subMeshes;
            if (_subMeshes.Count == 0)
            {
                _subMeshes.Add(new int[0]);
            }
            RecalculateBounds();
        }

        internal override Object CloneObject()
        {
            var copy = (Mesh)base.CloneObject();
            copy._subMeshes = _subMeshes.Select(s => (int[])s.Clone()).ToList();
            return copy;
        }
    }
}
