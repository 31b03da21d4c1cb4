// Stand-in for Triangle.NET's TriangleNet.Geometry (the library is not served here): the points, contours and
// polygons the game triangulates, and the Triangulate call that meshes a polygon.
using System;
using System.Collections.Generic;
using TriangleNet.Meshing;

namespace TriangleNet.Geometry
{
    public class Vertex : IEquatable<Vertex>
    {
        public Vertex()
        {
        }

        public Vertex(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }

        public double Y { get; set; }

        public int ID { get; set; }

        public bool Equals(Vertex other) => other is not null && X == other.X && Y == other.Y;

        public override bool Equals(object obj) => Equals(obj as Vertex);

        public override int GetHashCode() => HashCode.Combine(X, Y);

        public static bool operator ==(Vertex left, Vertex right) => left is null ? right is null : left.Equals(right);

        public static bool operator !=(Vertex left, Vertex right) => !(left == right);
    }

    public class Contour
    {
        public Contour(IEnumerable<Vertex> points)
        {
            Points = new List<Vertex>(points);
        }

        public List<Vertex> Points { get; }
    }

    public class Polygon
    {
        internal readonly List<(Contour Contour, bool Hole)> Contours = new List<(Contour, bool)>();

        public List<Vertex> Points { get; } = new List<Vertex>();

        /// <summary>Adds a free point: it becomes a mesh vertex if it lies inside the polygon.</summary>
        public void Add(Vertex vertex)
        {
            Points.Add(vertex);
        }

        /// <summary>Adds a closed contour whose edges the mesh keeps; a hole contour's inside is left out.</summary>
        public void Add(Contour contour, bool hole = false)
        {
            Points.AddRange(contour.Points);
            Contours.Add((contour, hole));
        }
    }

    public static class ExtensionMethods
    {
        /// <summary>
        /// Constrained Delaunay triangulation of the polygon: contour edges kept, holes cut out, free points
        /// inside used as vertices. Mesh vertices are the polygon's points without repeats, in order, then any
        /// point made where contours cross; each vertex ID is its index. Triangles are counter-clockwise.
        /// </summary>
        public static IMesh Triangulate(this Polygon polygon) => new ConstrainedMesh(polygon);
    }
}
