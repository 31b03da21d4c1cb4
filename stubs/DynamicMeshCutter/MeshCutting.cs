// Stand-in for DynamicMeshCutter's cut (an Asset Store library not served here): CutterBehaviour.GenerateCutInfo,
// Info, VirtualMesh and MeshCutting, a real cut of a triangle mesh by a plane into the parts on either side.
// Triangles across the plane are split at interpolated vertices (uvs and normals too); cut faces are not capped,
// the meshes cut are flat surfaces.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DynamicMeshCutter
{
    public class CutterBehaviour : MonoBehaviour
    {
        public static Info GenerateCutInfo(MeshTarget target, Vector3 worldPoint, Vector3 worldNormal)
        {
            return new Info { MeshTarget = target, PlanePoint = worldPoint, PlaneNormal = worldNormal.normalized };
        }
    }

    public class Info
    {
        public MeshTarget MeshTarget;
        /// <summary>The cut plane in world space.</summary>
        public Vector3 PlanePoint;
        public Vector3 PlaneNormal;
        /// <summary>The meshes made by the cut, set by the caller before MeshCreation.CreateObjects.</summary>
        public VirtualMesh[] CreatedMeshes;
    }

    /// <summary>A part made by a cut, in the target's local space.</summary>
    public class VirtualMesh
    {
        public Vector3[] Vertices;
        public int[] Triangles;
        public Vector2[] UVs;
        public Vector3[] Normals;
        /// <summary>0 on the side the plane normal points to, 1 on the other.</summary>
        public int Side;

        /// <summary>The connected pieces of this mesh (triangles joined through vertices at the same place).</summary>
        internal VirtualMesh[] SplitConnected()
        {
            int[] group = Enumerable.Range(0, Vertices.Length).ToArray();
            int Find(int i) => group[i] == i ? i : group[i] = Find(group[i]);
            var welded = new Dictionary<(long, long, long), int>();
            for (int i = 0; i < Vertices.Length; i++)
            {
                var key = ((long)System.Math.Round(Vertices[i].x * 1000.0), (long)System.Math.Round(Vertices[i].y * 1000.0), (long)System.Math.Round(Vertices[i].z * 1000.0));
                if (welded.TryGetValue(key, out int other))
                {
                    group[Find(i)] = Find(other);
                }
                else
                {
                    welded[key] = i;
                }
            }
            for (int i = 0; i < Triangles.Length; i += 3)
            {
                group[Find(Triangles[i + 1])] = Find(Triangles[i]);
                group[Find(Triangles[i + 2])] = Find(Triangles[i]);
            }
            var pieces = Enumerable.Range(0, Triangles.Length / 3).GroupBy(t => Find(Triangles[t * 3])).ToList();
            if (pieces.Count < 2)
            {
                return new[] { this };
            }
            return pieces.Select(piece =>
            {
                var builder = new PartBuilder(Vertices, UVs, Normals, null);
                foreach (int t in piece)
                {
                    builder.Add(Triangles[t * 3], Triangles[t * 3 + 1], Triangles[t * 3 + 2]);
                }
                return builder.ToMesh(Side);
            }).ToArray();
        }
    }

    public class MeshCutting
    {
        private const float OnPlane = 1e-4f;

        /// <summary>Cuts the target's mesh by the info's plane: the part on the normal's side first, then the other;
        /// sides with no triangles are left out, and with SeparateMeshes each side gives its connected pieces.</summary>
        public VirtualMesh[] Cut(ref Info info)
        {
            MeshTarget target = info.MeshTarget;
            Mesh mesh = target.GetComponent<MeshFilter>().sharedMesh;
            Vector3[] vertices = mesh.vertices;
            int[] triangles = mesh.triangles;
            var distances = new float[vertices.Length];
            for (int i = 0; i < vertices.Length; i++)
            {
                float d = Vector3.Dot(info.PlaneNormal, target.transform.TransformPoint(vertices[i]) - info.PlanePoint);
                distances[i] = Mathf.Abs(d) < OnPlane ? 0f : d;
            }
            var sides = new[]
            {
                new PartBuilder(vertices, mesh.uv, mesh.normals, distances),
                new PartBuilder(vertices, mesh.uv, mesh.normals, distances)
            };
            for (int i = 0; i + 2 < triangles.Length; i += 3)
            {
                int a = triangles[i], b = triangles[i + 1], c = triangles[i + 2];
                sides[0].AddClipped(a, b, c, 1f);
                if (distances[a] != 0f || distances[b] != 0f || distances[c] != 0f)
                {
                    sides[1].AddClipped(a, b, c, -1f);
                }
            }
            var parts = new List<VirtualMesh>();
            for (int side = 0; side < 2; side++)
            {
                if (sides[side].HasTriangles)
                {
                    VirtualMesh part = sides[side].ToMesh(side);
                    parts.AddRange(target.SeparateMeshes ? part.SplitConnected() : new[] { part });
                }
            }
            return parts.ToArray();
        }
    }

    /// <summary>Collects the triangles of one part, sharing the source's vertices and the points where edges cross the plane.</summary>
    internal class PartBuilder
    {
        private readonly Vector3[] _vertices;
        private readonly Vector2[] _uvs;
        private readonly Vector3[] _normals;
        private readonly float[] _distances;
        private readonly Dictionary<long, int> _indices = new Dictionary<long, int>();
        private readonly List<Vector3> _outVertices = new List<Vector3>();
        private readonly List<Vector2> _outUvs = new List<Vector2>();
        private readonly List<Vector3> _outNormals = new List<Vector3>();
        private readonly List<int> _outTriangles = new List<int>();

        public PartBuilder(Vector3[] vertices, Vector2[] uvs, Vector3[] normals, float[] distances)
        {
            _vertices = vertices;
            _uvs = uvs != null && uvs.Length == vertices.Length ? uvs : null;
            _normals = normals != null && normals.Length == vertices.Length ? normals : null;
            _distances = distances;
        }

        public bool HasTriangles => _outTriangles.Count > 0;

        public void Add(int a, int b, int c)
        {
            _outTriangles.Add(Corner(a));
            _outTriangles.Add(Corner(b));
            _outTriangles.Add(Corner(c));
        }

        /// <summary>Adds what of the triangle lies on the side of the sign (its corners there and the crossings of its
        /// edges), fanned into triangles in the source's winding.</summary>
        public void AddClipped(int a, int b, int c, float sign)
        {
            int[] corners = { a, b, c };
            var polygon = new List<int>(4);
            for (int k = 0; k < 3; k++)
            {
                int p = corners[k], q = corners[(k + 1) % 3];
                if (sign * _distances[p] >= 0f)
                {
                    polygon.Add(Corner(p));
                }
                if (_distances[p] * _distances[q] < 0f)
                {
                    polygon.Add(Crossing(p, q));
                }
            }
            for (int k = 1; k + 1 < polygon.Count; k++)
            {
                _outTriangles.Add(polygon[0]);
                _outTriangles.Add(polygon[k]);
                _outTriangles.Add(polygon[k + 1]);
            }
        }

        public VirtualMesh ToMesh(int side)
        {
            return new VirtualMesh
            {
                Vertices = _outVertices.ToArray(),
                Triangles = _outTriangles.ToArray(),
                UVs = _outUvs.ToArray(),
                Normals = _outNormals.ToArray(),
                Side = side
            };
        }

        private int Corner(int p)
        {
            return Vertex(-1 - p, p, p, 0f);
        }

        private int Crossing(int p, int q)
        {
            int lo = System.Math.Min(p, q), hi = System.Math.Max(p, q);
            return Vertex((long)lo * _vertices.Length + hi, lo, hi, _distances[lo] / (_distances[lo] - _distances[hi]));
        }

        private int Vertex(long key, int from, int to, float t)
        {
            if (_indices.TryGetValue(key, out int index))
            {
                return index;
            }
            index = _outVertices.Count;
            _indices[key] = index;
            _outVertices.Add(Vector3.Lerp(_vertices[from], _vertices[to], t));
            if (_uvs != null)
            {
                _outUvs.Add(_uvs[from] + (_uvs[to] - _uvs[from]) * t);
            }
            if (_normals != null)
            {
                _outNormals.Add(Vector3.Lerp(_normals[from], _normals[to], t).normalized);
            }
            return index;
        }
    }
}
