/*
 * Builds the meshes for a rectangular hole sunk into ground made of area elements.
 * GenerateHoleInShape drives the work. It first builds a top surface of one nine-point fan per
 * grid cell, draped onto the ground by downward raycasts, and gives it to the hole object's
 * MeshFilter and, with both windings, to its MeshCollider. It then builds a bottom mesh for the
 * first child: a wall strip joining a ring traced around the rectangle near ground level to a ring
 * pushed inward and down, closed by a floor. Vertices are computed as world points with the hole
 * object's rotation applied, and a field holds the per-call random range that the inward offsets
 * read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Taldatec.CoAdapt.Data;
using Taldatec.CoAdapt.Data.MapElements;
using Taldatec.CoAdapt.Extensions;
using UnityEngine;

namespace Taldatec.CoAdapt.MapEditor
{
    public class TerrainHoleGenerator : MonoBehaviour
    {
        [SerializeField]
        private MapData _mapData = default;
        /// <summary>
        /// Each read draws a fresh factor between 1 - _randomRange and 1 + _randomRange, for
        /// example 0.75 to 1.25 with the default 0.25, so each bottom point gets its own inward
        /// offset; with the field at 0 the factor is exactly 1.
        /// </summary>
        private float randomIndent => UnityEngine.Random.Range(1f - _randomRange, 1f + _randomRange);
        /// <summary>
        /// Set at the start of each GenerateHoleInShape call, before any bottom point reads
        /// randomIndent.
        /// </summary>
        private float _randomRange = 0f;

        /// <summary>
        /// size counts cells along the local x and z axes; its signs pick the direction to grow and
        /// its absolute values the cell counts. The transform's rotation is read while the points
        /// are built, and only afterwards is the transform reset, so the rotation is not applied
        /// twice.
        /// </summary>
        public void GenerateHoleInShape(GameObject holeElement, Vector3 startPoint, Vector2Int size, float depth, float indent, float heightMod = 0.15f, float randomRange = 0.25f)
        {
            _randomRange = randomRange;
            Mesh topMesh;
            GenerateTopElementMesh(out topMesh, startPoint, size, holeElement.transform, heightMod);
            holeElement.GetComponent<MeshFilter>().mesh = topMesh;
            // The collider gets a copy with every triangle also reversed, so it can be hit from
            // above and below.
            holeElement.GetComponent<MeshCollider>().sharedMesh = GenerateTwoSidedCollider(topMesh);

            Mesh bottomMesh;
            // The top mesh must exist first because its bounds give the height the bottom ring
            // starts from.
            GenerateBottomElementMesh(out bottomMesh, startPoint, size, depth, indent, holeElement.transform, topMesh.bounds, heightMod);
            holeElement.transform.GetChild(0).GetComponent<MeshFilter>().mesh = bottomMesh;

            //Remove rotation and scale
            TransformExtensions.ResetTransform(holeElement.transform);
        }

        /// <summary>
        /// Walks |size.x| by |size.y| cells, stepping one CellSize per cell in the direction of
        /// each size sign and rotating the step by rotationTransform, and appends one fan per cell.
        /// A zero size component gives an empty mesh.
        /// </summary>
        private void GenerateTopElementMesh(out Mesh mesh, Vector3 startPoint, Vector2Int size, Transform rotationTransform, float heightMod)
        {
            List<Vector3> allVertices = new List<Vector3>();
            List<int> triangles = new List<int>();

            for (int i = 0; i < Mathf.Abs(size.x); i++)
            {
                for (int j = 0; j < Mathf.Abs(size.y); j++)
                {
                    (Vector3[] vertices, int[] tris) triangleInfo = GeneratePartAtPoint(startPoint + rotationTransform.TransformDirection(new Vector3(i * _mapData.CellSize * Normalize(size.x), 0, j * _mapData.CellSize * Normalize(size.y))), rotationTransform, heightMod);
                    // Fan indices count from 0 within their nine points, so they are shifted by
                    // the points already collected: the second cell's indices start at 9, the
                    // third's at 18.
                    for (int k = 0; k < triangleInfo.tris.Length; k++)
                    {
                        triangleInfo.tris[k] += allVertices.Count;
                    }
                    allVertices.AddRange(triangleInfo.vertices);
                    triangles.AddRange(triangleInfo.tris);
                }
            }

            mesh = new Mesh();
            mesh.vertices = allVertices.ToArray();
            mesh.triangles = triangles.ToArray();
            GenerateMeshUV(ref mesh);
            mesh.RecalculateNormals();
        }

        /// <summary>
        /// The border vertices are added before the floor's because the floor's indices are written
        /// against that combined order.
        /// </summary>
        private void GenerateBottomElementMesh(out Mesh mesh, Vector3 startPoint, Vector2Int size, float depth, float indent, Transform rotationTransform, Bounds topBounds, float heightMod)
        {
            // Center of the rectangle: half of size times CellSize, made into a 3D offset by
            // ToVector3Pos and rotated like the top grid.
            Vector3 center = startPoint + rotationTransform.TransformDirection(((Vector2)size * _mapData.CellSize).ToVector3Pos() / 2);

            float height = topBounds.min.y;
            // When size.x is greater than 1, start and center drop to the lowest point of the top
            // mesh; width-one holes keep their heights and instead snap their bottom ring to the
            // ground in GenerateHoleBorder.
            if (size.x > 1)
            {
                startPoint.y = height;
                center.y = height;
            }

            (Vector3[] vertices, int[] indices) borderMeshInfo = GenerateHoleBorder(center, startPoint, depth, indent, size, rotationTransform, heightMod);
            (Vector3[] vertices, int[] indices) centerMeshInfo = GenerateHoleCenter(borderMeshInfo.vertices, center, size, depth, rotationTransform);

            mesh = new Mesh();
            List<int> triangles = new List<int>();
            triangles.AddRange(borderMeshInfo.indices);
            triangles.AddRange(centerMeshInfo.indices);
            List<Vector3> vertices = new List<Vector3>();
            vertices.AddRange(borderMeshInfo.vertices);
            vertices.AddRange(centerMeshInfo.vertices);
            mesh.vertices = vertices.ToArray();
            mesh.triangles = triangles.ToArray();
            mesh.RecalculateNormals();
        }

        /// <summary>
        /// Returns two rings of verticesCount points: the first traces the rectangle's outline, the
        /// second holds the same points moved inward by indent cells and down by depth. The outline
        /// starts at a corner, runs along z for |size.y| cells, along x for |size.x|, back along z
        /// and back along x, ending on the start corner again so the strip closes.
        /// </summary>
        private (Vector3[] vertices, int[] indices) GenerateHoleBorder(Vector3 center, Vector3 startPoint, float depth, float indent, Vector2Int size, Transform rotTransform, float heightMod)
        {
            Vector2Int absSize = new Vector2Int(Mathf.Abs(size.x), Mathf.Abs(size.y));
            // One point per cell edge on the perimeter plus a repeat of the first corner: size
            // (2,3) gives (2+3)*2+1 = 11 points per ring and 22 vertices.
            int verticesCount = ((absSize.x + absSize.y) * 2 + 1); //one sided holes
            Vector3[] vertices = new Vector3[verticesCount * 2];

            // Shift back by half a cell in the direction of each size sign, from the first cell's
            // center to the corner the outline starts at.
            center -= rotTransform.TransformDirection(new Vector3(Normalize(size.x) * _mapData.CellSize / 2, 0, Normalize(size.y) * _mapData.CellSize / 2));
            startPoint -= rotTransform.TransformDirection(new Vector3(Normalize(size.x) * _mapData.CellSize / 2, 0, Normalize(size.y) * _mapData.CellSize / 2));


            vertices[0] = startPoint;
            vertices[0].y = GetHeightAtPoint(vertices[0]) + heightMod - 0.05f;
            // The start corner moves inward along both axes at once, diagonally into the hole.
            vertices[verticesCount] = startPoint + rotTransform.TransformDirection(Vector3.right + Vector3.forward) * _mapData.CellSize * indent + Vector3.down * depth;
            for (int i = 1; i < absSize.y + 1; i++)
            {
                vertices[i] = (startPoint + rotTransform.TransformPoint(new Vector3(0, 0, i * Normalize(size.y) * _mapData.CellSize)));
                vertices[verticesCount + i] = vertices[i] + rotTransform.TransformDirection(Vector3.right) * _mapData.CellSize * indent * randomIndent + Vector3.down * depth;
                // The bottom point is derived before this snap, so it sits depth below the
                // unsnapped height rather than below the ground.
                vertices[i].y = GetHeightAtPoint(vertices[i]) + 0.2f;
            }

            // The last point of each side is a corner; adding the next side's inward step gives it
            // a diagonal offset like the start corner, and the same is done after each later side.
            vertices[verticesCount + absSize.y] += rotTransform.TransformDirection(Vector3.back) * _mapData.CellSize * indent;
            for (int i = 1; i < absSize.x + 1; i++)
            {
                vertices[absSize.y + i] = startPoint + rotTransform.TransformPoint(new Vector3(i * Normalize(size.x) * _mapData.CellSize, 0, size.y * _mapData.CellSize));
                vertices[(verticesCount) + absSize.y + i] = vertices[absSize.y + i] + rotTransform.TransformDirection(Vector3.back) * _mapData.CellSize * indent * randomIndent + Vector3.down * depth;
                vertices[absSize.y + i].y = GetHeightAtPoint(vertices[absSize.y + i]) + 0.2f;
            }

            vertices[verticesCount + absSize.y + absSize.x] += rotTransform.TransformDirection(Vector3.left) * _mapData.CellSize * indent;
            for (int i = 1; i < absSize.y + 1; i++)
            {
                vertices[absSize.y + absSize.x + i] = startPoint + rotTransform.TransformPoint(new Vector3(size.x * _mapData.CellSize, 0, size.y * _mapData.CellSize - i * Normalize(size.y) * _mapData.CellSize));
                vertices[verticesCount + absSize.y + absSize.x + i] = vertices[absSize.y + absSize.x + i] + rotTransform.TransformDirection(Vector3.left) * _mapData.CellSize * indent * randomIndent + Vector3.down * depth;
                vertices[absSize.y + absSize.x + i].y = GetHeightAtPoint(vertices[absSize.y + absSize.x + i]) + 0.2f;
            }
            vertices[verticesCount + absSize.y + absSize.x + absSize.y] += rotTransform.TransformDirection(Vector3.forward) * _mapData.CellSize * indent;
            for (int i = 1; i < absSize.x + 1; i++)
            {
                vertices[absSize.y + absSize.x + absSize.y + i] = startPoint + rotTransform.TransformPoint(new Vector3(size.x * _mapData.CellSize - i * Normalize(size.x) * _mapData.CellSize, 0, 0));
                vertices[verticesCount + absSize.y + absSize.x + absSize.y + i] = vertices[absSize.y + absSize.x + absSize.y + i] + rotTransform.TransformDirection(Vector3.forward) * _mapData.CellSize * indent * randomIndent + Vector3.down * depth;
                vertices[absSize.y + absSize.x + absSize.y + i].y = GetHeightAtPoint(vertices[absSize.y + absSize.x + absSize.y + i]) + 0.2f;
            }
            // The closing point repeats the start corner and takes the remaining inward step.
            vertices[vertices.Length - 1] += rotTransform.TransformDirection(Vector3.right) * _mapData.CellSize * indent;

            // Width-one holes lay the whole bottom ring on the ground at depth below it.
            if (absSize.x == 1)
            {
                for (int i = verticesCount; i < vertices.Length; i++)
                {
                    vertices[i].y = GetHeightAtPoint(vertices[i]) - depth;
                }
            }

            // One quad of two triangles per pair of neighbouring outline points: verticesCount - 1
            // quads, so 10 quads and 60 indices for size (2,3).
            int[] triangles = new int[(verticesCount * 2 - 2) * 3];

            for (int i = 0, k = 0; i < triangles.Length; i += 6, k++)
            {
                // Each quad uses top points k and k+1 and bottom points k+verticesCount and
                // k+verticesCount+1.
                triangles[i] = k + 1;
                triangles[i + 1] = k + verticesCount;
                triangles[i + 2] = k;

                triangles[i + 3] = k + 1;
                triangles[i + 4] = k + verticesCount + 1;
                triangles[i + 5] = k + verticesCount;

                if (k + verticesCount + 1 == vertices.Length)
                {
                    Debug.Log((k + verticesCount + 1).ToString() + "  " + vertices.Length.ToString());
                }
                if (k + 1 == verticesCount)
                {
                    Debug.Log(k + 1);
                }
            }

            return (vertices, triangles);
        }

        /// <summary>
        /// Builds the floor from the bottom ring. The returned indices already count the border's
        /// 2*verticesCount vertices ahead of the returned ones, so they hold only once appended
        /// after the border mesh.
        /// </summary>
        private (Vector3[] vertices, int[] indices) GenerateHoleCenter(Vector3[] vertices, Vector3 center, Vector2Int size, float depth, Transform rotTransform)
        {
            Vector2Int absSize = new Vector2Int(Math.Abs(size.x), Math.Abs(size.y));
            int verticesCount = ((absSize.x + absSize.y) * 2 + 1); //one sided holes

            // A width-one hole gets a strip joining bottom-ring points from both ends toward the
            // middle; for size (1,3), verticesCount 9 gives 4 quads.
            if (absSize.x == 1)
            {
                Vector3[] firstLine = new Vector3[verticesCount];
                Array.Copy(vertices, verticesCount, firstLine, 0, firstLine.Length);

                int[] indices = new int[(verticesCount - 1) * 3];
                for (int i = 0, k = 0; i < indices.Length; i += 6, k++)
                {
                    indices[i] = k + verticesCount * 2;
                    indices[i + 1] = k + verticesCount * 2 + 1;
                    indices[i + 2] = verticesCount * 3 - 2 - k;

                    indices[i + 3] = verticesCount * 3 - 2 - k;
                    indices[i + 4] = k + verticesCount * 2 + 1;
                    indices[i + 5] = verticesCount * 3 - 3 - k;
                }
                return (firstLine, indices);
            }

            // Other holes get a fan: the bottom ring plus one extra point sunk 1.2 times depth
            // below the center.
            Vector3[] verticesArray = new Vector3[verticesCount + 1];
            Array.Copy(vertices, verticesCount, verticesArray, 0, verticesArray.Length - 1);
            verticesArray[verticesArray.Length - 1] = center - Vector3.up * depth * 1.2f;

            int[] ind = new int[(verticesCount - 1) * 3];
            for (int i = 0, k = 0; i < ind.Length; i += 3, k++)
            {
                ind[i] = k + verticesCount * 2 + 1;
                // vertices.Length + verticesCount equals 3*verticesCount, the combined index of
                // that extra point, while 2*verticesCount is where the copied ring starts.
                ind[i + 1] = vertices.Length + verticesCount;
                ind[i + 2] = k + verticesCount * 2;
            }

            return (verticesArray, ind);
        }

        /// <summary>
        /// One cell's surface as 8 triangles around point 0. Point 0 is the offset from
        /// startingPosition to the nearest multiple of CellSize in x and z, at most half a cell:
        /// with CellSize 2 and x 3.4 it is 2*2 - 3.4 = 0.6. Points 1 to 8 circle the cell square,
        /// corners at ±CellSize/2 and edge points in line with point 0.
        /// </summary>
        private (Vector3[] vertices, int[] indices) GeneratePartAtPoint(Vector3 startingPosition, Transform rotationTransform, float heightMod)
        {
            Vector3[] vertices = new Vector3[9];
            vertices[0] = new Vector3(Mathf.RoundToInt(startingPosition.x / _mapData.CellSize) * _mapData.CellSize - startingPosition.x, 0,
                Mathf.RoundToInt(startingPosition.z / _mapData.CellSize) * _mapData.CellSize - startingPosition.z);
            vertices[1] = new Vector3(-_mapData.CellSize / 2, 0, -_mapData.CellSize / 2);
            vertices[2] = new Vector3(vertices[0].x, 0, -_mapData.CellSize / 2);
            vertices[3] = new Vector3(_mapData.CellSize / 2, 0, -_mapData.CellSize / 2);
            vertices[4] = new Vector3(_mapData.CellSize / 2, 0, vertices[0].z);
            vertices[5] = new Vector3(_mapData.CellSize / 2, 0, _mapData.CellSize / 2);
            vertices[6] = new Vector3(vertices[0].x, 0, _mapData.CellSize / 2);
            vertices[7] = new Vector3(-_mapData.CellSize / 2, 0, _mapData.CellSize / 2);
            vertices[8] = new Vector3(-_mapData.CellSize / 2, 0, vertices[0].z);

            // Rotate into the object's facing, move to the cell and drape onto the ground plus
            // heightMod.
            for (int i = 0; i < vertices.Length; i++)
            {
                vertices[i] = startingPosition + rotationTransform.TransformDirection(vertices[i]);
                vertices[i].y = GetHeightAtPoint(vertices[i]) + heightMod;
            }
            int[] triangles = new int[24];
            // j runs 1 to 8, each triangle joins the next rim point, j and the hub; (j % 8) + 1
            // wraps 8 back to 1 to close the fan.
            for (int i = 0, j = 1; i < 24; i += 3)
            {
                triangles[i] = (j % 8) + 1;
                triangles[i + 1] = j;
                triangles[i + 2] = 0;
                j++;
            }
            return (vertices, triangles);
        }

        /// <summary>
        /// UVs are the flattened vertex positions divided by WorldSize, so they depend on where a
        /// vertex lies on the map, not on its place in the mesh.
        /// </summary>
        private void GenerateMeshUV(ref Mesh mesh)
        {
            Vector2[] newUV = new Vector2[mesh.vertices.Length];
            for (int i = 0; i < newUV.Length; i++)
            {
                newUV[i] = mesh.vertices[i].ConvertToFlat2() / _mapData.WorldSize;
            }
            mesh.uv = newUV;
        }

        /// <summary>
        /// Casts down from 10 above the point over 100 units against area elements; on a miss it
        /// retries 100 higher, and once the point is above 1000 it gives 0. From y = 0 that is up
        /// to 11 casts, at y = 0, 100, ..., 1000, before y = 1100 returns 0.
        /// </summary>
        private float GetHeightAtPoint(Vector3 position)
        {
            if (position.y > 1000)
                return 0;
            if (Physics.Raycast(position + Vector3.up * 10, Vector3.down, out RaycastHit hit, 100, (int)LayerMaskBase.AreaElementLayerMask))
            {
                return hit.point.y;
            }
            return GetHeightAtPoint(position + (Vector3.up * 100));
        }

        private float GetLowestPointInArea(Vector3 center, Vector3 size, Quaternion rotation)
        {
            var hits = Physics.BoxCastAll(new Vector3(center.x, -2, center.z), size + Vector3.up, Vector3.up, rotation, 1000, (int)LayerMaskBase.AreaElementLayerMask);
            if (hits == null || hits.Length == 0)
                return 0;

            return hits[0].point.y;
        }

        /// <summary>
        /// Sign of val as -1, 0 or 1.
        /// </summary>
        private int Normalize(int val)
        {
            if (val < 0)
                return -1;
            if (val == 0)
                return 0;
            return 1;
        }

        /// <summary>
        /// Appending the reversed index array flips each triangle's winding: [0,1,2,3,4,5] gains
        /// [5,4,3,2,1,0], the triangles (5,4,3) and (2,1,0).
        /// </summary>
        private Mesh GenerateTwoSidedCollider(Mesh mesh)
        {
            int[] indicies = mesh.triangles;
            int[] inverted = new int[indicies.Length];
            Array.Copy(indicies, inverted, indicies.Length);
            Array.Reverse(inverted);
            indicies = indicies.Concat(inverted).ToArray();

            Mesh colliderMesh = new Mesh
            {
                vertices = mesh.vertices,
                triangles = indicies
            };
            colliderMesh.RecalculateBounds();
            return colliderMesh;
        }
    }
}
