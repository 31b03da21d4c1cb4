/*
 * Keeps one shared record of the map's geographic extent and its height grid, exposing sizes both
 * as ints and as the NativeArrays themselves, which job structs can hold. UpdateMapBoundingBox
 * comes first: from the box and TileSize it derives the area in square kilometres, the terrain
 * size in metres and the height-grid dimensions. UpdateHeightMap then copies an incoming height
 * array and, over several frames, shifts it so its lowest sample becomes zero. IsHeightMapUpdating
 * stays true until that finishes. GetPointHeight samples the grid at terrain positions by triangle
 * interpolation, and OnDestroy frees the arrays.
 */
using System.Collections;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;

namespace Taldatec.CoAdapt.MapGenerator.Data
{
    public class MapGeneratorData : MonoBehaviour
    {
        public static MapGeneratorData Instance { get; private set; }
        /// <summary>
        /// True from StartCoroutine until the coroutine's last step clears the handle.
        /// </summary>
        public bool IsHeightMapUpdating { get { return _updateHeightMapCoroutine != null; } }
    
        public int TileSize { get { return _tileSize[0]; } }
        public NativeArray<int> TileSizeNativeArray { get { return _tileSize; } }
        public BoundingBox MapBoundingBox { get { return _mapBoundingBox; } }
        public int TerrainWidth { get { return _terrainWidth[0]; } }
        public int TerrainLength { get { return _terrainLength[0]; } }
        public NativeArray<int> TerrainWidthNativeArray { get { return _terrainWidth; } }
        public NativeArray<int> TerrainLengthNativeArray { get { return _terrainLength; } }
        public NativeArray<float> HeightMapNativeArray { get { return _heightMap; } }
        public int HeightMapWidth { get { return _heightMapWidth[0]; } }
        public int HeightMapLength { get { return _heightMapLength[0]; } }
        public NativeArray<int> HeightMapWidthNativeArray { get { return _heightMapWidth; } }
        public NativeArray<int> HeightMapLengthNativeArray { get { return _heightMapLength; } }
        public float SquareKilometers { get { return _squareKilometers; } }
    
        /// <summary>
        /// One-element persistent arrays hold scalar sizes, so the same memory can be given to
        /// jobs. The tile size defaults to 2 terrain metres per height sample. The other sizes stay
        /// 0 until CalculatePointsCount runs.
        /// </summary>
        [SerializeField] NativeArray<int> _tileSize = new(new[] { 2 }, Allocator.Persistent);
        [SerializeField] BoundingBox _mapBoundingBox;
        [SerializeField] NativeArray<int> _terrainWidth = new(1, Allocator.Persistent);
        [SerializeField] NativeArray<int> _terrainLength = new(1, Allocator.Persistent);
        /// <summary>
        /// Row-major grid indexed x + HeightMapWidth * y, first allocated when
        /// UpdateHeightMapCoroutine copies an input.
        /// </summary>
        [SerializeField] NativeArray<float> _heightMap;
        [SerializeField] NativeArray<int> _heightMapWidth = new(1, Allocator.Persistent);
        [SerializeField] NativeArray<int> _heightMapLength = new(1, Allocator.Persistent);
        [SerializeField] float _squareKilometers;
        Coroutine _updateHeightMapCoroutine;
        /// <summary>
        /// Handle of whichever height job was scheduled last, so a restart can complete it before
        /// its arrays are freed.
        /// </summary>
        JobHandle _updateHeightMapJobHandle;
        /// <summary>
        /// One-slot result array for the min-height job; it lives for a single coroutine run.
        /// </summary>
        NativeArray<float> _minHeight;
    
        /// <summary>
        /// Keeps the first instance as Instance. A later duplicate removes only this component, and
        /// its OnDestroy frees its own arrays without clearing Instance.
        /// </summary>
        void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
            } 
            else if (Instance != this) 
            {    
                Destroy(this);  
            } 
        }

        void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }

            // Persistent allocations are not released automatically and must be disposed here.
            _tileSize.Dispose();
            _terrainWidth.Dispose();
            _terrainLength.Dispose();
            _heightMap.Dispose();
            _heightMapWidth.Dispose();
            _heightMapLength.Dispose();
        }

        /// <summary>
        /// Bottom/Top are read as latitudes and Left/Right as longitudes. Sizes are recalculated at
        /// once, but an existing height grid is not resized.
        /// </summary>
        public void UpdateMapBoundingBox(float left, float bottom, float right, float top)
        {
            _mapBoundingBox.Left = left;
            _mapBoundingBox.Bottom = bottom;
            _mapBoundingBox.Right = right;
            _mapBoundingBox.Top = top;

            CalculatePointsCount();
        }    
    
        public void UpdateHeightMap(NativeArray<float> heightMap)
        {
            // A run in flight is stopped first. Its job must be completed before _minHeight is
            // disposed, because a scheduled job still uses that array.
            if (_updateHeightMapCoroutine != null)
            {
                StopCoroutine(_updateHeightMapCoroutine);
                _updateHeightMapJobHandle.Complete();
                if (_minHeight.IsCreated)
                    _minHeight.Dispose();
            }

            // The coroutine copies heightMap, so the caller still owns its array and must dispose
            // it.
            _updateHeightMapCoroutine = StartCoroutine(UpdateHeightMapCoroutine(heightMap));
        }

        /// <summary>
        /// Takes a position in terrain metres, divides it by TileSize to get grid coordinates and
        /// clamps it into the grid. It then returns an exact sample, a linear blend along one axis,
        /// or a blend inside one of the two triangles the cell is split into along its A-B
        /// diagonal.
        /// </summary>
        public float GetPointHeight(float x, float y)
        {
            if (_heightMap == null || _heightMap.Length == 0)
            {
                return 0f;
            }
        
            if (_tileSize[0] != 1)
            {
                x /= _tileSize[0];
                y /= _tileSize[0];
            }

            // Clamping to width-1 and length-1 keeps the ceiling indices below inside the array,
            // so positions off the map repeat the edge heights.
            if (x < 0f)
            {
                x = 0f;
            } 
            else if (x > _heightMapWidth[0] - 1)
            {
                x = _heightMapWidth[0] - 1;
            }

            if (y < 0f)
            {
                y = 0f;
            }
            else if (y > _heightMapLength[0] - 1)
            {
                y = _heightMapLength[0] - 1;
            }
        
            // Both coordinates are whole, so a direct lookup works; e.g. x=3, y=2 on a 750-wide
            // grid reads index 1503.
            if (x % 1f == 0f && y % 1f == 0f)
            {
                return _heightMap[(int)x + _heightMapWidth[0] * (int)y];
            }
        
            // A is the lower-left corner and B the upper-right corner of the cell containing the
            // point.
            var Ax = Mathf.FloorToInt(x);
            var Bx = Mathf.CeilToInt(x);
            var Ay = Mathf.FloorToInt(y);
            var By = Mathf.CeilToInt(y);
        
            // On a vertical grid line only y is fractional, so the samples below and above are
            // blended by y's fraction.
            if (x % 1f == 0f)
            {
                return Mathf.Lerp(_heightMap[(int)x + _heightMapWidth[0] * Ay], _heightMap[(int)x + _heightMapWidth[0] * By], y % 1f);
            }

            // On a horizontal grid line the left and right samples are blended by x's fraction.
            if (y % 1f == 0f)
            {
                return Mathf.Lerp(_heightMap[Ax + _heightMapWidth[0] * (int)y], _heightMap[Bx + _heightMapWidth[0] * (int)y], x % 1f);
            }

            // Check in what direction extrapolated point is
            var tx = x % 1f;
            var ty = y % 1f;
            var A = new Vector2(Ax, Ay);
            var B = new Vector2(Bx, By);
            // The diagonal points along (1,1). A positive signed angle means ty > tx, so the point
            // is above the diagonal; a negative angle means below it, and zero means on it.
            var angle = Vector2.SignedAngle(B - A, new Vector2(tx, ty));
        
            if (angle > 0f)
            {
                // Extrapolated point is in upper left direction (corner ABC)
                var C = new Vector2(Ax, By);
                // The line from corner C through the point meets diagonal AB at D. The height at D
                // comes from A and B, and the result then blends from D toward C.
                var D = DataMathf.IntersectionPointOfTwoLines(A, B, C, new Vector2(x, y));
            
                var tValue = Vector2.Distance(A, B);
                var z = Vector2.Distance(A, D);
                // (tValue - z) / tValue is 1 at A and 0 at B, so the weight moves toward A's
                // height as D nears A.
                var heightAtD = Mathf.Lerp(_heightMap[Bx + _heightMapWidth[0] * By], _heightMap[Ax + _heightMapWidth[0] * Ay], (tValue - z) / tValue);
            
                tValue = Vector2.Distance(C, D);
                z = Vector2.Distance(C, new Vector2(x, y));
                // E.g. x=0.25, y=0.75 in cell (0,0)-(1,1) gives D=(0.5,0.5), so heightAtD is the
                // mean of A and B. The point is halfway from D to C, so heights A=0, B=2, C=4 give
                // 1 at D and 2.5 here, matching the plane through that triangle.
                return Mathf.Lerp(heightAtD, _heightMap[Ax + _heightMapWidth[0] * By], (tValue - z) / tValue);
            }
            
            if (angle < 0f)
            {
                // Extrapolated point is in lower right direction (corner ABD)
                var D = new Vector2(Bx, Ay);
                // Mirrors the case above with corner D=(Bx,Ay); the crossing with the diagonal is
                // stored in C.
                var C = DataMathf.IntersectionPointOfTwoLines(A, B, D, new Vector2(x, y));
            
                var tValue = Vector2.Distance(A, B);
                var z = Vector2.Distance(A, C);
                var heightAtD = Mathf.Lerp(_heightMap[Bx + _heightMapWidth[0] * By], _heightMap[Ax + _heightMapWidth[0] * Ay], (tValue - z) / tValue);
            
                tValue = Vector2.Distance(D, C);
                z = Vector2.Distance(D, new Vector2(x, y));
                return Mathf.Lerp(heightAtD, _heightMap[Bx + _heightMapWidth[0] * Ay], (tValue - z) / tValue);
            }
        
            // Extrapolated point is in same direction (same triangle)
            var length = Vector2.Distance(A, B);
            var pointLength = Vector2.Distance(A, new Vector2(x, y));
            // The fraction is 1 at A and 0 at B, so the two diagonal corners are blended by
            // distance from A.
            return Mathf.Lerp(_heightMap[Bx + _heightMapWidth[0] * By], _heightMap[Ax + _heightMapWidth[0] * Ay], (length - pointLength) / length);
        }
    
        /// <summary>
        /// Width is measured along the bottom edge and length along the left edge, in kilometres.
        /// E.g. 1.5 km by 1 km gives 1.5 km² and terrain of 1500 by 1000 metres, which with
        /// TileSize 2 is a 750 by 500 height grid.
        /// </summary>
        void CalculatePointsCount()
        {
            var tmpWidth = DataMathf.CalculateDistanceOnEarth(_mapBoundingBox.Bottom, _mapBoundingBox.Left, _mapBoundingBox.Bottom, _mapBoundingBox.Right);
            var tmpLength = DataMathf.CalculateDistanceOnEarth(_mapBoundingBox.Bottom, _mapBoundingBox.Left, _mapBoundingBox.Top, _mapBoundingBox.Left);
            _squareKilometers = tmpWidth * tmpLength;
        
            _terrainWidth[0] = (int)(tmpWidth * 1000f);
            _terrainLength[0] = (int)(tmpLength * 1000f);
            _heightMapWidth[0] = Mathf.CeilToInt(_terrainWidth[0] / _tileSize[0]);
            _heightMapLength[0] = Mathf.CeilToInt(_terrainLength[0] / _tileSize[0]);
        }
    
        public IEnumerator UpdateHeightMapCoroutine(NativeArray<float> heightMap)
        {
            // The old grid is freed before the copy is made. The copy uses Persistent memory
            // because it is kept in a field across frames.
            _heightMap.Dispose();
            _heightMap = new NativeArray<float>(heightMap, Allocator.Persistent);

            // Seeded with float.MaxValue so any smaller sample replaces it. An empty grid leaves
            // the seed, which passes the check below, but the parallel job then has no indices.
            var minHeight = _minHeight = new NativeArray<float>(new []{float.MaxValue}, Allocator.Persistent);

            var getDataMinHeightJob = new GetDataMinHeightJob()
            {
                InputHeightMap = _heightMap,
                MinHeight = minHeight
            };
            // Kept in the field so UpdateHeightMap can complete it if this run is stopped.
            var getDataMinHeightJobHandle = _updateHeightMapJobHandle = getDataMinHeightJob.Schedule();
        
            // Polling IsCompleted yields a frame at a time instead of blocking. Complete() is
            // still required before the main thread may read minHeight.
            while (!getDataMinHeightJobHandle.IsCompleted)
            {
                yield return null;
            }
            getDataMinHeightJobHandle.Complete();

            // Only a positive minimum is removed; e.g. heights 120, 135, 150 become 0, 15, 30,
            // while a grid already at or below zero keeps its values.
            if (minHeight[0] > 0f)
            {
                var normalizeDataHeightJob = new NormalizeDataHeightJob()
                {
                    InputHeightMap = _heightMap,
                    MinHeight = minHeight[0]
                };
                // Runs 32 indices per batch and depends on the finished min job, so the dependency
                // chain stays valid.
                var normalizeDataHeightJobHandle = _updateHeightMapJobHandle = normalizeDataHeightJob.Schedule(_heightMap.Length, 32, getDataMinHeightJobHandle);
                while (!normalizeDataHeightJobHandle.IsCompleted)
                {
                    yield return null;
                }
                normalizeDataHeightJobHandle.Complete();
            }

            _minHeight.Dispose();
            // Clearing the handle here is what makes IsHeightMapUpdating turn false.
            _updateHeightMapCoroutine = null;
        }
    
        /// <summary>
        /// Runs as a single-threaded IJob because every step reads and writes the same MinHeight[0]
        /// slot.
        /// </summary>
        [BurstCompile(CompileSynchronously = true)]
        struct GetDataMinHeightJob : IJob
        {
            [ReadOnly] public NativeArray<float> InputHeightMap;
            public NativeArray<float> MinHeight;
        
            public void Execute()
            {
                for (var i = 0; i < InputHeightMap.Length; i++)
                {
                    if (InputHeightMap[i] < MinHeight[0])
                    {
                        MinHeight[0] = InputHeightMap[i];
                    }
                }
            }
        }
    
        /// <summary>
        /// Each index is independent, so the subtraction runs in parallel and writes in place into
        /// the stored grid.
        /// </summary>
        [BurstCompile(CompileSynchronously = true)]
        struct NormalizeDataHeightJob : IJobParallelFor
        {
            [ReadOnly] public float MinHeight;
        
            public NativeArray<float> InputHeightMap;

            public void Execute(int index)
            {
                InputHeightMap[index] -= MinHeight;
            }
        }
    }
}
