// Stand-in for Triangle.NET's meshing (the library is not served here): NetTopologySuite gives the constrained
// Delaunay triangulation of the contours less the holes; the polygon's other points are then inserted and the
// Delaunay property restored by edge flips that never cross a contour edge.
using System.Collections.Generic;
using System.Linq;
using NetTopologySuite.Algorithm;
using NetTopologySuite.Geometries;
using NetTopologySuite.Geometries.Utilities;
using NetTopologySuite.Triangulate.Polygon;
using TriangleNet.Geometry;
using NtsGeometry = NetTopologySuite.Geometries.Geometry;
using NtsPolygon = NetTopologySuite.Geometries.Polygon;
using TrianglePredicate = NetTopologySuite.Triangulate.QuadEdge.TrianglePredicate;
using Triangle = TriangleNet.Topology.Triangle;
using Vertex = TriangleNet.Geometry.Vertex;

namespace TriangleNet.Meshing
{
    /// <summary>
    /// The library's IMesh also exposes edges, segments, holes and bounds; this one gives only
    /// vertices and triangles.
    /// </summary>
    public interface IMesh
    {
        ICollection<Vertex> Vertices { get; }

        ICollection<Triangle> Triangles { get; }
    }

    internal sealed class ConstrainedMesh : IMesh
    {
        private static readonly GeometryFactory Factory = new GeometryFactory();

        private readonly List<Vertex> _vertices = new List<Vertex>();
        private readonly List<Coordinate> _coordinates = new List<Coordinate>();
        private readonly Dictionary<(double, double), int> _ids = new Dictionary<(double, double), int>();
        private readonly List<int[]> _triangles = new List<int[]>();
        private readonly Dictionary<(int, int), int> _edges = new Dictionary<(int, int), int>();
        private readonly HashSet<(int, int)> _segments = new HashSet<(int, int)>();

        public ConstrainedMesh(TriangleNet.Geometry.Polygon polygon)
        {
            foreach (Vertex point in polygon.Points)
            {
                IdOf(point.X, point.Y);
            }

            var shells = new List<LinearRing>();
            var holes = new List<NtsPolygon>();
            foreach ((Contour contour, bool hole) in polygon.Contours)
            {
                LinearRing ring = ToRing(contour.Points);
                if (ring == null)
                {
                    continue;
                }
                if (!hole)
                {
                    shells.Add(ring);
                }
                else if (Factory.CreatePolygon(ring).Area > 0)
                {
                    holes.Add(Factory.CreatePolygon(ring));
                }
            }

            foreach (LinearRing shell in shells)
            {
                // Each hole becomes an interior ring of every shell whose ring holds the hole's
                // interior point, and NetTopologySuite triangulates the area with those rings cut
                // out. Triangle.NET instead carves triangles away outward from a point inside each
                // hole.
                LinearRing[] inner = holes.Where(h => PointLocation.IsInRing(h.InteriorPoint.Coordinate, shell.Coordinates)).Select(h => h.Shell).ToArray();
                NtsGeometry area = Factory.CreatePolygon(shell, inner);
                if (!area.IsValid)
                {
                    // An invalid shell, together with its holes, is repaired by NetTopologySuite's
                    // GeometryFixer before it is triangulated, and the repair can change the
                    // outline. Triangle.NET has no such repair step.
                    area = GeometryFixer.Fix(area);
                }
                foreach (var tri in new ConstrainedDelaunayTriangulator(area).GetTriangles())
                {
                    AddTriangle(IdOf(tri.GetCoordinate(0)), IdOf(tri.GetCoordinate(1)), IdOf(tri.GetCoordinate(2)));
                }
                foreach (LineString ring in PolygonExtracter.GetPolygons(area).Cast<NtsPolygon>().SelectMany(p => p.InteriorRings.Prepend(p.ExteriorRing)))
                {
                    for (int i = 1; i < ring.NumPoints; i++)
                    {
                        _segments.Add(Key(IdOf(ring.GetCoordinateN(i - 1)), IdOf(ring.GetCoordinateN(i))));
                    }
                }
            }

            var used = new HashSet<int>(_triangles.SelectMany(t => t));
            for (int id = 0; id < _vertices.Count; id++)
            {
                if (!used.Contains(id))
                {
                    Insert(id);
                }
            }

            Triangles = _triangles.Select(t => new Triangle(_vertices[t[0]], _vertices[t[1]], _vertices[t[2]])).ToList();
        }

        public ICollection<Vertex> Vertices => _vertices;

        public ICollection<Triangle> Triangles { get; }

        private static LinearRing ToRing(List<Vertex> points)
        {
            var coordinates = new CoordinateList();
            foreach (Vertex point in points)
            {
                coordinates.Add(new Coordinate(point.X, point.Y), false);
            }
            coordinates.CloseRing();
            return coordinates.Count >= 4 ? Factory.CreateLinearRing(coordinates.ToCoordinateArray()) : null;
        }

        private static (int, int) Key(int a, int b) => a < b ? (a, b) : (b, a);

        private int IdOf(Coordinate coordinate) => IdOf(coordinate.X, coordinate.Y);

        private int IdOf(double x, double y)
        {
            if (!_ids.TryGetValue((x, y), out int id))
            {
                id = _vertices.Count;
                _ids.Add((x, y), id);
                _vertices.Add(new Vertex(x, y) { ID = id });
                _coordinates.Add(new Coordinate(x, y));
            }
            return id;
        }

        private int Orient(int a, int b, Coordinate p) => (int)Orientation.Index(_coordinates[a], _coordinates[b], p);

        private void AddTriangle(int a, int b, int c)
        {
            int orientation = Orient(a, b, _coordinates[c]);
            if (orientation != 0)
            {
                _triangles.Add(null);
                SetTriangle(_triangles.Count - 1, a, orientation > 0 ? b : c, orientation > 0 ? c : b);
            }
        }

        // Writes a counter-clockwise triangle into a slot and keeps the directed-edge index in step.
        private void SetTriangle(int slot, int a, int b, int c)
        {
            int[] old = _triangles[slot];
            for (int i = 0; old != null && i < 3; i++)
            {
                var edge = (old[i], old[(i + 1) % 3]);
                if (_edges.TryGetValue(edge, out int owner) && owner == slot)
                {
                    _edges.Remove(edge);
                }
            }
            _triangles[slot] = new[] { a, b, c };
            _edges[(a, b)] = slot;
            _edges[(b, c)] = slot;
            _edges[(c, a)] = slot;
        }

        private void AppendTriangle(int a, int b, int c)
        {
            _triangles.Add(null);
            SetTriangle(_triangles.Count - 1, a, b, c);
        }

        private int Third(int slot, int a)
        {
            int[] t = _triangles[slot];
            return t[(System.Array.IndexOf(t, a) + 2) % 3];
        }

        // Returns the slot itself when p is in the triangle (edge: the edge p lies on, or -1), else the
        // neighbour beyond an edge that p lies outside of, or -1 when there is none.
        private int Step(int slot, Coordinate p, out int edge)
        {
            int[] t = _triangles[slot];
            edge = -1;
            for (int i = 0; i < 3; i++)
            {
                int side = Orient(t[i], t[(i + 1) % 3], p);
                if (side < 0)
                {
                    return _edges.TryGetValue((t[(i + 1) % 3], t[i]), out int next) ? next : -1;
                }
                if (side == 0)
                {
                    edge = i;
                }
            }
            return slot;
        }

        private int Locate(Coordinate p, out int edge)
        {
            int slot = _triangles.Count - 1;
            for (int steps = 0; slot >= 0 && steps < _triangles.Count; steps++)
            {
                int next = Step(slot, p, out edge);
                if (next == slot)
                {
                    return slot;
                }
                slot = next;
            }
            for (slot = 0; slot < _triangles.Count; slot++)
            {
                if (Step(slot, p, out edge) == slot)
                {
                    return slot;
                }
            }
            edge = -1;
            return -1;
        }

        private void Insert(int id)
        {
            int slot = Locate(_coordinates[id], out int edge);
            if (slot < 0)
            {
                return;
            }
            var stack = new Stack<(int, int)>();
            int[] t = _triangles[slot];
            if (edge < 0)
            {
                SetTriangle(slot, t[0], t[1], id);
                AppendTriangle(t[1], t[2], id);
                AppendTriangle(t[2], t[0], id);
                stack.Push((t[0], t[1]));
                stack.Push((t[1], t[2]));
                stack.Push((t[2], t[0]));
            }
            else
            {
                int u = t[edge], v = t[(edge + 1) % 3], w = t[(edge + 2) % 3];
                bool hasOther = _edges.TryGetValue((v, u), out int other);
                SetTriangle(slot, u, id, w);
                AppendTriangle(id, v, w);
                stack.Push((w, u));
                stack.Push((v, w));
                if (hasOther)
                {
                    int x = Third(other, v);
                    SetTriangle(other, v, id, x);
                    AppendTriangle(id, u, x);
                    stack.Push((x, v));
                    stack.Push((u, x));
                }
                if (_segments.Remove(Key(u, v)))
                {
                    _segments.Add(Key(u, id));
                    _segments.Add(Key(id, v));
                }
            }

            // Lawson flips: an edge whose opposite vertex lies inside the circumcircle is swapped.
            while (stack.Count > 0)
            {
                (int u, int v) = stack.Pop();
                if (_segments.Contains(Key(u, v)) || !_edges.TryGetValue((u, v), out int first) || !_edges.TryGetValue((v, u), out int second))
                {
                    continue;
                }
                int p = Third(first, u), q = Third(second, v);
                if (!TrianglePredicate.IsInCircleRobust(_coordinates[u], _coordinates[v], _coordinates[p], _coordinates[q])
                    || Orient(u, q, _coordinates[p]) <= 0 || Orient(q, v, _coordinates[p]) <= 0)
                {
                    continue;
                }
                SetTriangle(first, u, q, p);
                SetTriangle(second, q, v, p);
                stack.Push((u, q));
                stack.Push((q, v));
            }
        }
    }
}
