/*
 * Simplifies a mesh laid out on a square grid in the XZ plane by merging triangles that touch
 * off-grid vertices back into whole half-cell triangles. The mesh is copied into Vertex and
 * Triangle objects that share vertices by reference, so identity stands for vertex index.
 * RemoveUnnecessaryTriangles rewrites those lists and drops unused vertices, and
 * ConvertStructToMesh builds a new Mesh from them. Cell size and world size are static, so
 * SetWorldSize affects every later call.
 */
using System.Collections.Generic;
using UnityEngine;
using Taldatec.CoAdapt.Extensions;

namespace Taldatec.CoAdapt.MapEditor
{
    public static class MeshOptimizer
    {
        /// <summary>
        /// Grid spacing in world units, used to snap centroids to cell corners and to test whether
        /// a vertex lies on the grid.
        /// </summary>
        private static float _cellSize = 3f;
        /// <summary>
        /// Divisor for UV coordinates in ConvertStructToMesh, changed only through SetWorldSize.
        /// </summary>
        private static Vector2 _worldSize = new Vector2(196, 196);

        public static void SetWorldSize(Vector2 size)
        {
            _worldSize = size;
        }

        public static Mesh OptimizeForAreaElement(Mesh mesh)
        {
            ConvertMeshToStruct(mesh, out List<Triangle> triangles, out List<Vertex> vertices);
            RemoveUnnecessaryTriangles(triangles, vertices);
            return ConvertStructToMesh(triangles, vertices);
        }

        private static void RemoveUnnecessaryTriangles(List<Triangle> triangles, List<Vertex> vertices)
        {
            // i is adjusted inside the loop as triangles are removed at or before it and inserted
            // at the front, so it keeps pointing past the triangle just handled.
            for (int i = 0; i < triangles.Count; i++)
            {
                // Only triangles with at least one vertex off the grid are candidates; triangles
                // whose corners all lie on grid points are kept as they are.
                if (System.Array.Exists(triangles[i].triangleVertices, (Vertex vert) => !IsAtGridPosition(vert.position)))
                {
                    // The centroid picks the grid cell: with cell size 3, centroid (4, y, 5) lies
                    // in the cell from (3,3) to (6,6).
                    var averagePosition = GetAveragePosition(triangles[i].triangleVertices);
                    if (CornerVerticesExists(averagePosition, vertices, out Vertex v1, out Vertex v2) && ThirdVertexExists(vertices, averagePosition, v1, v2, out Vertex thirdVertice))
                    {
                        // Collects every triangle whose centroid falls inside the candidate
                        // half-cell triangle, tested in XZ only.
                        var triangleList = triangles
                            .FindAll(triangle => IsPointInTriangle(v1.position, v2.position, thirdVertice.position, GetAveragePosition(triangle.triangleVertices)));
                        // The pieces are replaced only when their areas add up to the half-cell
                        // triangle's area within 0.001, meaning they cover it fully; otherwise the
                        // loop moves on.
                        if (Mathf.Abs(CalculateArea(triangleList) - CalculateArea(v1.position, v2.position, thirdVertice.position)) > 0.001f)
                        {
                            continue;
                        }

                        for (int j = 0; j < triangleList.Count; j++)
                        {
                            var index = triangles.IndexOf(triangleList[j]);
                            triangles.Remove(triangleList[j]);
                            // Each removal at or before i shifts the current position down by one,
                            // including i itself when the current triangle is among the pieces.
                            if(index <= i)
                            {
                                i--;
                            }
                        }

                        Triangle newTriangle;
                        // Winds the replacement clockwise as seen from above (positive y), the
                        // order Unity renders as front-facing. The same vertex objects are reused,
                        // so their normals carry over.
                        if (IsClockwise(new Vertex[] { v1, v2, thirdVertice }))
                        {
                            newTriangle = new Triangle(v1, v2, thirdVertice);
                        }
                        else
                        {
                            newTriangle = new Triangle(thirdVertice, v2, v1);
                        }
                        // IsMatching ignores order, so a triangle with the same three vertices in
                        // any winding blocks a duplicate. Inserting at index 0 shifts everything
                        // right, hence ++i.
                        if (!triangles.Exists(triangle => triangle.IsMatching(newTriangle)))
                        {
                            triangles.Insert(0, newTriangle);
                            ++i;
                        }
                    }
                }       
            }
            // Drops vertices that no remaining triangle references, compared by reference.
            // ConvertStructToMesh then rebuilds the indices from this shorter list.
            vertices.RemoveAll(vertex => !triangles.Exists(triangle => System.Array.Exists(triangle.triangleVertices, vert => vert == vertex)));
        }

        /// <summary>
        /// Finds the mesh vertices at the lower corner (floor of x/cell and z/cell) and the upper
        /// corner (ceiling) of the centroid's cell, matching x and z within 0.001 and ignoring y.
        /// Both out values are null when either corner is missing.
        /// </summary>
        private static bool CornerVerticesExists(Vector3 averagePosition, List<Vertex> vertices, out Vertex v1, out Vertex v2)
        {
            Vector2 vert1 = new Vector2(Mathf.FloorToInt(averagePosition.x / _cellSize) * _cellSize,
                        Mathf.FloorToInt(averagePosition.z / _cellSize) * _cellSize);
            Vector2 vert2 = new Vector2(Mathf.CeilToInt(averagePosition.x / _cellSize) * _cellSize,
                    Mathf.CeilToInt(averagePosition.z / _cellSize) * _cellSize);
            if ((v1 = vertices.Find((Vertex vert) => Mathf.Abs(vert.position.x - vert1.x) < 0.001f && Mathf.Abs(vert.position.z - vert1.y) < 0.001f)) != null &&
                (v2 = vertices.Find((Vertex vert) => Mathf.Abs(vert.position.x - vert2.x) < 0.001f && Mathf.Abs(vert.position.z - vert2.y) < 0.001f)) != null)
            {
                return true;
            }

            v1 = null;
            v2 = null;
            return false;
        }

        /// <summary>
        /// Picks the remaining corner on the centroid's side of the vertical plane through the
        /// diagonal v1–v2: the (floor x, ceil z) corner on the plane's positive side, else the
        /// (ceil x, floor z) corner. Matching uses x and z within 0.001, and thirdVertex is null
        /// when no vertex matches.
        /// </summary>
        private static bool ThirdVertexExists(List<Vertex> vertices, Vector3 averagePosition, Vertex v1, Vertex v2, out Vertex thirdVertex)
        {
            Plane plane = new Plane(v1.position, v2.position, (v1.position + v2.position) * 0.5f + Vector3.up);

            Vector2 vertToCompare;
            if (plane.GetSide(averagePosition))
            {
                vertToCompare = new Vector2(Mathf.FloorToInt(averagePosition.x / _cellSize) * _cellSize,
                            Mathf.CeilToInt(averagePosition.z / _cellSize) * _cellSize);
            }
            else
            {
                vertToCompare = new Vector2(Mathf.CeilToInt(averagePosition.x / _cellSize) * _cellSize,
                        Mathf.FloorToInt(averagePosition.z / _cellSize) * _cellSize);
            }

            if((thirdVertex = vertices.Find((Vertex vert) => Mathf.Abs(vert.position.x - vertToCompare.x) < 0.001f && Mathf.Abs(vert.position.z - vertToCompare.y) < 0.001f)) != null)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// True when x and z, each shifted by 186, are whole multiples of _cellSize within 0.0001.
        /// Mathf.Abs covers the negative remainders that C# % returns for negative values.
        /// </summary>
        private static bool IsAtGridPosition(Vector3 position)
        {
            return Mathf.Abs((position.x + 186) % _cellSize) < 0.0001f && Mathf.Abs((position.z + 186) % _cellSize) < 0.0001f;
        }   

        /// <summary>
        /// Point-in-triangle test in the XZ projection. Each edge gets a vertical plane whose third
        /// point is the edge midpoint raised by one, and the point must lie on the same side of
        /// each edge plane as the opposite corner.
        /// </summary>
        public static bool IsPointInTriangle(Vector3 point1, Vector3 point2, Vector3 point3, Vector3 pointToCheck)
        {
            Plane plane1 = new Plane(point1, point2, (point1 + point2) * 0.5f + Vector3.up);
            Plane plane2 = new Plane(point2, point3, (point2 + point3) * 0.5f + Vector3.up);
            Plane plane3 = new Plane(point1, point3, (point1 + point3) * 0.5f + Vector3.up);

            return IsOnSameSide(plane1, point3, pointToCheck) &&
                   IsOnSameSide(plane2, point1, pointToCheck) &&
                   IsOnSameSide(plane3, point2, pointToCheck);
        }

        private static bool IsOnSameSide(Plane plane, Vector3 point1, Vector3 point2)
        {
            return plane.GetSide(point1) == plane.GetSide(point2);
        }

        private static int OrientPoint(Vector3 a, Vector3 b, Vector3 c)
        {
            Vector3 ab = b - a, ac = c - a;
            return (Det(ab, ac) > 0) ? 1 : -1;
        }

        private static float Det(Vector3 v1, Vector3 v2)
        {
            return (v1.x * v2.z - v1.z * v2.x);
        }


        private static float CalculateArea(List<Triangle> triangles)
        {
            float area = 0;
            for (int j = 0; j < triangles.Count; j++)
            {
                area += CalculateArea(triangles[j].triangleVertices[0].position, triangles[j].triangleVertices[1].position, triangles[j].triangleVertices[2].position);
            }
            return area;
        }

        private static float CalculateArea(Vector3 pos1, Vector3 pos2, Vector3 pos3)
        {
            return GetArea(GetArms(pos1, pos2, pos3));
        }

        private static (float, float, float) GetArms(Vector3 point1, Vector3 point2, Vector3 point3)
        {
            return (Vector3.Distance(point1, point2), Vector3.Distance(point1, point3), Vector3.Distance(point2, point3));
        }

        /// <summary>
        /// Heron's formula on the three side lengths. For a degenerate triangle, rounding can make
        /// the product slightly negative, and the resulting NaN is reported as zero area.
        /// </summary>
        private static float GetArea((float, float, float) triangle)
        {
            var semiPerimter = (triangle.Item1 + triangle.Item2 + triangle.Item3) / 2;
            var area = Mathf.Sqrt(semiPerimter * (semiPerimter - triangle.Item1) * (semiPerimter - triangle.Item2) * (semiPerimter - triangle.Item3));
            if(float.IsNaN(area))
            {
                return 0;
            }

            return area;
        }

        private static Vector3 GetAveragePosition(Vertex[] vertices)
        {
            return (vertices[0].position + vertices[1].position + vertices[2].position) / 3;
        }

        public static Vector3 GetAveragePosition(Vector3[] vertices)
        {
            return (vertices[0] + vertices[1] + vertices[2]) / 3;
        }

        /// <summary>
        /// Shoelace-style sum over edges of (x2 − x1)(z2 + z1); a positive sum means clockwise as
        /// seen from above. Example: (0,0), (0,3), (3,3) in x,z gives 0 + 18 − 9 = 9, so the result
        /// is clockwise.
        /// </summary>
        private static bool IsClockwise(Vertex[] vertices)
        {
            double sum = 0.0;
            for (int i = 0; i < vertices.Length; i++)
            {
                Vertex v1 = vertices[i];
                Vertex v2 = vertices[(i + 1) % vertices.Length];
                sum += (v2.position.x - v1.position.x) * (v2.position.z + v1.position.z);
            }
            return sum > 0.0;
        }


        private class Triangle
        {
            public Vertex[] triangleVertices;

            public Triangle(Vertex vert1, Vertex vert2, Vertex vert3)
            {
                triangleVertices = new Vertex[] { vert1, vert2, vert3 };
            }

            /// <summary>
            /// True when every vertex of this triangle is, by reference, one of the other's,
            /// whatever the order or winding.
            /// </summary>
            public bool IsMatching(Triangle triangle)
            {
                for (int i = 0; i < triangleVertices.Length; i++)
                {
                    if (!System.Array.Exists(triangle.triangleVertices, vert => vert == triangleVertices[i]))
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// A class, so triangles share instances and == compares identity, not position.
        /// </summary>
        private class Vertex
        {
            public Vector3 position;
            public Vector3 normal;

            public Vertex(Vector3 position, Vector3 normal)
            {
                this.position = position;
                this.normal = normal;
            }
        }

        /// <summary>
        /// Creates one Vertex per mesh vertex and builds triangles from the index buffer in steps
        /// of three, so triangles that shared an index share the same Vertex object. Expects one
        /// normal per vertex.
        /// </summary>
        private static void ConvertMeshToStruct(Mesh mesh, out List<Triangle> triangles, out List<Vertex> vertices)
        {
            triangles = new List<Triangle>();
            vertices = new List<Vertex>();

            for (int i = 0; i < mesh.vertices.Length; i++)
            {
                vertices.Add(new Vertex(mesh.vertices[i], mesh.normals[i]));
            }

            for (int i = 0; i < mesh.triangles.Length; i += 3)
            {
                triangles.Add(new Triangle(vertices[mesh.triangles[i]],
                                           vertices[mesh.triangles[i + 1]],
                                           vertices[mesh.triangles[i + 2]]));
            }
        }

        /// <summary>
        /// Rebuilds the position, normal and UV arrays in list order, then maps each triangle
        /// corner back to its list index with IndexOf.
        /// </summary>
        private static Mesh ConvertStructToMesh(List<Triangle> tris, List<Vertex> verts)
        {
            Vector3[] vertices = new Vector3[verts.Count];       
            Vector3[] normals = new Vector3[verts.Count];
            Vector2[] uv = new Vector2[verts.Count];
            for (int i = 0; i < verts.Count; i++)
            {
                vertices[i] = verts[i].position;
                normals[i] = verts[i].normal;
                // UVs are the flattened position divided by _worldSize. With the default 196×196,
                // a vertex at 98 on both flattened axes gets UV (0.5, 0.5).
                uv[i] = vertices[i].ConvertToFlat2() / _worldSize;
            }

            int[] triangles = new int[tris.Count * 3];

            for (int i = 0; i < tris.Count; i++)
            {
                triangles[i * 3] = verts.IndexOf(tris[i].triangleVertices[0]);
                triangles[i * 3 + 1] = verts.IndexOf(tris[i].triangleVertices[1]);
                triangles[i * 3 + 2] = verts.IndexOf(tris[i].triangleVertices[2]);

                if (triangles[i * 3] > vertices.Length || triangles[i * 3 + 1] > vertices.Length || triangles[i * 3 + 2] > vertices.Length ||
                    triangles[i * 3] == -1 || triangles[i * 3 + 1] == -1 || triangles[i * 3 + 2] == -1)
                {
                    Debug.LogWarning($"triangle {i} is not correct  {triangles[i * 3]}  {triangles[i * 3 + 1]}  {triangles[i * 3 + 2]}   vertlen {vertices.Length}");
                }

                // When a corner's object is not in the list, falls back to the first vertex at
                // exactly the same position.
                if (triangles[i * 3] == -1)
                {
                    triangles[i * 3] = verts.FindIndex((vertex) => vertex.position == tris[i].triangleVertices[0].position);
                }
                if (triangles[i * 3 + 1] == -1)
                {
                    triangles[i * 3 + 1] = verts.FindIndex((vertex) => vertex.position == tris[i].triangleVertices[1].position);
                }
                if (triangles[i * 3 + 2] == -1)
                {
                    triangles[i * 3 + 2] = verts.FindIndex((vertex) => vertex.position == tris[i].triangleVertices[2].position);
                }

                if (triangles[i * 3] > vertices.Length || triangles[i * 3 + 1] > vertices.Length || triangles[i * 3 + 2] > vertices.Length ||
                    triangles[i * 3] == -1 || triangles[i * 3 + 1] == -1 || triangles[i * 3 + 2] == -1)
                {
                    Debug.LogError($"triangle {i} is not correct  {triangles[i * 3]}  {triangles[i * 3 + 1]}  {triangles[i * 3 + 2]}   vertlen {vertices.Length}");
                }
            }


            Mesh mesh = new Mesh()
            {
                vertices = vertices,
                normals = normals,
                triangles = triangles,
                uv = uv
            };

            mesh.RecalculateBounds();

            return mesh;
        }

    }
}
