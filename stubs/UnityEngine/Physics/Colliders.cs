// Stand-in for UnityEngine.Collider, BoxCollider and MeshCollider (Unity is not available here):
// the shapes the plain physics queries test, in world space through their transforms.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        /// <summary>First contact of the query with this collider; distance 0 when a sphere or box touches it at the start.</summary>
        internal virtual bool Cast(in Sweep s, out float distance, out Vector3 point, out Vector3 normal)
        {
            distance = 0f;
            point = normal = Vector3.zero;
            return false;
        }
    }

    public sealed class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        internal OrientedBox WorldBox => new OrientedBox(transform.TransformPoint(center), Vector3.Scale(size * 0.5f, transform.lossyScale), transform.rotation);

        public override Bounds bounds => new Bounds(WorldBox.Center, WorldBox.Extents * 2f);

        internal override bool Cast(in Sweep s, out float distance, out Vector3 point, out Vector3 normal)
        {
            OrientedBox box = WorldBox;
            point = normal = Vector3.zero;
            var axes = new List<Vector3>(15);
            box.AddAxes(axes);
            switch (s.Kind)
            {
                case ShapeKind.Ray:
                    if (!Geometry.SweepSat(new[] { s.Origin }, box.Corners(), axes, s.Direction, s.MaxDistance, out distance, out normal) || distance <= 0f)
                    {
                        return false;
                    }
                    point = s.At(distance);
                    return true;
                case ShapeKind.Sphere:
                    distance = float.PositiveInfinity;
                    if ((box.ClosestPoint(s.Origin) - s.Origin).sqrMagnitude <= s.Radius * s.Radius)
                    {
                        distance = 0f;
                    }
                    else
                    {
                        Vector3[] tris = box.Triangles();
                        for (int i = 0; i < tris.Length; i += 3)
                        {
                            Vector3 n = Geometry.Normal(tris[i], tris[i + 1], tris[i + 2]);
                            if (Geometry.SphereSweepTriangle(s.Origin, s.Radius, s.Direction, tris[i], tris[i + 1], tris[i + 2], n, out float t) && t < distance)
                            {
                                distance = t;
                            }
                        }
                    }
                    if (distance > s.MaxDistance)
                    {
                        return false;
                    }
                    Vector3 centre = s.At(distance);
                    point = box.ClosestPoint(centre);
                    normal = (centre - point).sqrMagnitude > 1e-12f ? (centre - point).normalized : -s.Direction;
                    return true;
                default:
                    s.Box.AddAxes(axes);
                    Geometry.AddCrossAxes(axes, new[] { box.AxisX, box.AxisY, box.AxisZ }, new[] { s.Box.AxisX, s.Box.AxisY, s.Box.AxisZ });
                    if (!Geometry.SweepSat(s.Box.Corners(), box.Corners(), axes, s.Direction, s.MaxDistance, out distance, out normal))
                    {
                        return false;
                    }
                    OrientedBox moved = s.Box.Moved(s.Direction * distance);
                    point = box.ClosestPoint(moved.Center);
                    for (int i = 0; i < 4; i++)
                    {
                        point = box.ClosestPoint(moved.ClosestPoint(point));
                    }
                    return true;
            }
        }
    }

    /// <summary>
    /// The mesh is baked when first tested after sharedMesh is set (a mesh changed in place without being set again
    /// is picked up only when its vertex count changes). Back faces are not hit (see Physics.queriesHitBackfaces);
    /// a convex collider is solid, a concave one is its surface only.
    /// </summary>
    public sealed class MeshCollider : Collider
    {
        private Mesh _mesh;
        private bool _meshSet;
        private Mesh _bakedMesh;
        private Vector3[] _local;
        private int[] _triangles;
        private Matrix4x4 _matrix;
        private Vector3[] _world;
        private Vector3[] _normals;
        private Bounds _bounds;
        // The triangles by the squares of a grid over x and z that their boxes touch: a query tests those near it only.
        private const float GRID_SQUARE = 2f;
        private Dictionary<(int, int), List<int>> _grid;
        private int[] _seen;
        private int _query;

        public bool convex { get; set; }

        /// <summary>Until set, the mesh of the MeshFilter beside it, as when Unity adds the collider.</summary>
        public Mesh sharedMesh
        {
            get
            {
                // Until a mesh is found, this looks again on every read, so a MeshFilter or mesh
                // added later is still picked up; Unity takes the filter's mesh only when the
                // collider is added.
                if (!_meshSet && gameObject != null)
                {
                    _mesh = GetComponent<MeshFilter>()?.sharedMesh;
                    _meshSet = _mesh != null;
                }
                return _mesh;
            }
            set
            {
                _mesh = value;
                _meshSet = true;
                _bakedMesh = null;
            }
        }

        public override Bounds bounds => Prepare() ? _bounds : base.bounds;

        private bool Prepare()
        {
            Mesh mesh = sharedMesh;
            if (mesh == null)
            {
                return false;
            }
            if (!ReferenceEquals(mesh, _bakedMesh) || mesh.vertexCount != _local.Length)
            {
                _bakedMesh = mesh;
                _local = mesh.vertices;
                _triangles = mesh.triangles;
                _world = null;
            }
            Matrix4x4 m = transform.localToWorldMatrix;
            if (_world == null || !m.Equals(_matrix))
            {
                _matrix = m;
                var world = new List<Vector3>(_triangles.Length);
                var normals = new List<Vector3>(_triangles.Length / 3);
                for (int i = 0; i + 2 < _triangles.Length; i += 3)
                {
                    if (_triangles[i] >= _local.Length || _triangles[i + 1] >= _local.Length || _triangles[i + 2] >= _local.Length)
                    {
                        continue;
                    }
                    Vector3 a = m.MultiplyPoint3x4(_local[_triangles[i]]), b = m.MultiplyPoint3x4(_local[_triangles[i + 1]]), c = m.MultiplyPoint3x4(_local[_triangles[i + 2]]);
                    world.Add(a);
                    world.Add(b);
                    world.Add(c);
                    normals.Add(Geometry.Normal(a, b, c));
                }
                _world = world.ToArray();
                _normals = normals.ToArray();
                _grid = null;
                _bounds = new Bounds(_world.Length > 0 ? _world[0] : transform.position, Vector3.zero);
                foreach (Vector3 v in _world)
                {
                    _bounds.Encapsulate(v);
                }
            }
            return _world.Length > 0;
        }

        private bool Contains(Vector3 p)
        {
            for (int i = 0; i < _normals.Length; i++)
            {
                if (Vector3.Dot(p - _world[i * 3], _normals[i]) > 0f)
                {
                    return false;
                }
            }
            return true;
        }

        internal override bool Cast(in Sweep s, out float distance, out Vector3 point, out Vector3 normal)
        {
            distance = float.PositiveInfinity;
            point = normal = Vector3.zero;
            if (!Prepare())
            {
                return false;
            }
            // Convex here means the mesh's own faces taken as a solid, where a point behind every
            // face plane is inside; Unity instead builds a convex hull from the vertices, so a
            // concave mesh marked convex gives other results here than in Unity.
            if (convex && s.Kind != ShapeKind.Ray && Contains(s.Origin))
            {
                distance = 0f;
                return true;
            }
            bool cull = convex || !Physics.queriesHitBackfaces;
            bool bounded = s.SweptBounds(out Bounds swept);
            Vector3 lo = swept.min, hi = swept.max;
            List<int> near = bounded ? TrianglesNear(lo, hi) : null;
            for (int k = 0, count = near?.Count ?? _normals.Length; k < count; k++)
            {
                int i = near?[k] ?? k;
                Vector3 a = _world[i * 3], b = _world[i * 3 + 1], c = _world[i * 3 + 2], n = _normals[i];
                if (n == Vector3.zero || (cull && Vector3.Dot(n, s.Direction) > 0f))
                {
                    continue;
                }
                if (bounded && (Math.Max(a.x, Math.Max(b.x, c.x)) < lo.x || Math.Min(a.x, Math.Min(b.x, c.x)) > hi.x
                    || Math.Max(a.y, Math.Max(b.y, c.y)) < lo.y || Math.Min(a.y, Math.Min(b.y, c.y)) > hi.y
                    || Math.Max(a.z, Math.Max(b.z, c.z)) < lo.z || Math.Min(a.z, Math.Min(b.z, c.z)) > hi.z))
                {
                    continue;
                }
                if (Geometry.CastTriangle(s, a, b, c, n, out float t, out Vector3 p, out Vector3 nn) && t < distance)
                {
                    distance = t;
                    point = p;
                    normal = nn;
                    if (t <= 0f && s.Kind != ShapeKind.Ray)
                    {
                        break;
                    }
                }
            }
            return distance <= s.MaxDistance;
        }

        /// <summary>The triangles, in order, whose boxes may meet lo..hi in x and z; null when testing all costs less.</summary>
        private List<int> TrianglesNear(Vector3 lo, Vector3 hi)
        {
            if (_normals.Length < 64)
            {
                return null;
            }
            if (_grid == null)
            {
                _grid = new Dictionary<(int, int), List<int>>();
                _seen = new int[_normals.Length];
                for (int i = 0; i < _normals.Length; i++)
                {
                    Vector3 a = _world[i * 3], b = _world[i * 3 + 1], c = _world[i * 3 + 2];
                    for (int x = Square(Math.Min(a.x, Math.Min(b.x, c.x))); x <= Square(Math.Max(a.x, Math.Max(b.x, c.x))); x++)
                    {
                        for (int z = Square(Math.Min(a.z, Math.Min(b.z, c.z))); z <= Square(Math.Max(a.z, Math.Max(b.z, c.z))); z++)
                        {
                            if (!_grid.TryGetValue((x, z), out List<int> square))
                            {
                                _grid[(x, z)] = square = new List<int>();
                            }
                            square.Add(i);
                        }
                    }
                }
            }
            int x0 = Square(Math.Max(lo.x, _bounds.min.x)), x1 = Square(Math.Min(hi.x, _bounds.max.x));
            int z0 = Square(Math.Max(lo.z, _bounds.min.z)), z1 = Square(Math.Min(hi.z, _bounds.max.z));
            if (x1 < x0 || z1 < z0)
            {
                return new List<int>();
            }
            if ((long)(x1 - x0 + 1) * (z1 - z0 + 1) > _grid.Count)
            {
                return null;
            }
            _query++;
            var near = new List<int>();
            for (int x = x0; x <= x1; x++)
            {
                for (int z = z0; z <= z1; z++)
                {
                    if (_grid.TryGetValue((x, z), out List<int> square))
                    {
                        foreach (int i in square)
                        {
                            if (_seen[i] != _query)
                            {
                                _seen[i] = _query;
                                near.Add(i);
                            }
                        }
                    }
                }
            }
            near.Sort();
            return near;
        }

        private static int Square(float coordinate) => (int)Math.Floor(coordinate / GRID_SQUARE);
    }
}
