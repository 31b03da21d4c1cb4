// Stand-in for Triangle.NET's TriangleNet.Topology.Triangle (the library is not served here): a mesh triangle
// holding its three vertices, counter-clockwise.
using TriangleNet.Geometry;

namespace TriangleNet.Topology
{
    public class Triangle
    {
        private readonly Vertex[] _vertices;

        internal Triangle(Vertex first, Vertex second, Vertex third)
        {
            _vertices = new[] { first, second, third };
        }

        public Vertex GetVertex(int index) => _vertices[index];

        public int GetVertexID(int index) => _vertices[index].ID;

        public void SetVertex(int index, Vertex vertex)
        {
            _vertices[index] = vertex;
        }
    }
}
