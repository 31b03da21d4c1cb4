using System.Runtime.CompilerServices;
using TriangleNet.Geometry;
using TriangleNet.Topology;

namespace Taldatec.CoAdapt.MapGenerator.OpenStreetMap
{
    /// <summary>
    /// What the elements builders ask of a mesh triangle: the point where the terrain under it is read, and the split of
    /// the grid cells that follows the terrain's own.
    /// </summary>
    public static class TriangleExtensions
    {
        // The first half of a grid cell met, until the second: by the upper left corner they share.
        private static readonly ConditionalWeakTable<Vertex, Triangle> _waitingCellHalves = new ConditionalWeakTable<Vertex, Triangle>();

        /// <summary>The triangle's centroid.</summary>
        public static Vertex GetPivot(this Triangle triangle)
        {
            Vertex a = triangle.GetVertex(0), b = triangle.GetVertex(1), c = triangle.GetVertex(2);
            return new Vertex((a.X + b.X + c.X) / 3d, (a.Y + b.Y + c.Y) / 3d);
        }

        /// <summary>
        /// A square grid cell split along its falling diagonal, (x + 1, y)-(x, y + 1), is split along its rising one,
        /// (x, y)-(x + 1, y + 1), as the terrain's cells are, so the surface lies on the ground. Called for each triangle of
        /// a mesh: the cell's first half waits for its second, then both turn (counter-clockwise, as the mesh's).
        /// </summary>
        public static void CorrectRotationInGrid(this Triangle triangle)
        {
            // Triangles that are not a falling-diagonal half cell are left as they are; so are
            // halves already turned, since neither turned half has a right-angle corner matching
            // GetFallingCellHalfCorner.
            int corner = GetFallingCellHalfCorner(triangle);
            if (corner < 0)
            {
                return;
            }

            Vertex next = triangle.GetVertex((corner + 1) % 3);
            Vertex previous = triangle.GetVertex((corner + 2) % 3);
            // The falling diagonal: next and previous, its upper left end the one further left.
            bool isLowerLeft = next.X > previous.X;
            Vertex upperLeft = isLowerLeft ? previous : next;
            Vertex bottomRight = isLowerLeft ? next : previous;

            // The entry is matched by the Vertex reference, not its coordinates, so both halves
            // must hold the same upper left Vertex object. If nothing is waiting, the same
            // triangle comes again, the waiting one is no longer a falling half, or it lacks this
            // bottom right corner, then this triangle waits instead and replaces the earlier one.
            if (!_waitingCellHalves.TryGetValue(upperLeft, out Triangle other) || other == triangle || GetFallingCellHalfCorner(other) < 0
                || !(other.GetVertex(0) == bottomRight || other.GetVertex(1) == bottomRight || other.GetVertex(2) == bottomRight))
            {
                _waitingCellHalves.AddOrUpdate(upperLeft, triangle);
                return;
            }

            // Removed so that a third triangle at this corner cannot pair with a half already
            // turned.
            _waitingCellHalves.Remove(upperLeft);
            Triangle lowerLeft = isLowerLeft ? triangle : other;
            Triangle upperRight = isLowerLeft ? other : triangle;
            Vertex bottomLeft = lowerLeft.GetVertex(GetFallingCellHalfCorner(lowerLeft));
            Vertex topRight = upperRight.GetVertex(GetFallingCellHalfCorner(upperRight));

            // Both halves stay counter-clockwise: (x, y), (x + 1, y), (x + 1, y + 1) and (x, y),
            // (x + 1, y + 1), (x, y + 1).
            lowerLeft.SetVertex(0, bottomLeft);
            lowerLeft.SetVertex(1, bottomRight);
            lowerLeft.SetVertex(2, topRight);
            upperRight.SetVertex(0, bottomLeft);
            upperRight.SetVertex(1, topRight);
            upperRight.SetVertex(2, upperLeft);
        }

        /// <summary>
        /// The index of the right-angle corner of a half grid cell cut by the falling diagonal (lower left or upper right
        /// half, the legs along the axes and as long as each other), or -1.
        /// </summary>
        private static int GetFallingCellHalfCorner(Triangle triangle)
        {
            for (int i = 0; i < 3; i++)
            {
                Vertex corner = triangle.GetVertex(i), next = triangle.GetVertex((i + 1) % 3), previous = triangle.GetVertex((i + 2) % 3);
                double legX = next.X - corner.X, legY = previous.Y - corner.Y;
                // Equal legs of equal sign, in counter-clockwise order. For example, (0,0), (1,0),
                // (0,1) gives legs 1 and 1 at index 0, and (1,1), (0,1), (1,0) gives legs -1 and
                // -1 at index 0. The clockwise order of either half is not matched.
                if (next.Y == corner.Y && previous.X == corner.X && legX != 0d && legX == legY)
                {
                    return i;
                }
            }

            return -1;
        }
    }
}
