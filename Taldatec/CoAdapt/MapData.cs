using System.Collections.Generic;
using Taldatec.CoAdapt.Data;
using UnityEngine;

namespace Taldatec.CoAdapt
{
    /// <summary>
    /// The map's store: how much of each element is built on the map (area, length, volume or count)
    /// and which elements stand on each cell of the map grid. Every change is raised as an event,
    /// which the simulation follows.
    /// </summary>
    public class MapData : MonoBehaviour
    {
        #region Types

        /// <summary>
        /// One cell of the map grid: how many parts of each element cover it.
        /// </summary>
        public class ExistanceGrid
        {
            private readonly Dictionary<ID, int> _dict = new Dictionary<ID, int>();
            private readonly Dictionary<ID, ElementData> _datas = new Dictionary<ID, ElementData>();

            public Dictionary<ID, int> Dict => _dict;

            /// <summary>
            /// A new array on every read.
            /// </summary>
            public ElementData[] Elements => new List<ElementData>(_datas.Values).ToArray();

            /// <summary>
            /// A count of 0 or less removes the element, so a cell only holds elements actually
            /// present and never a negative count.
            /// </summary>
            internal void Set(ElementData data, int count)
            {
                if (count <= 0)
                {
                    _dict.Remove(data.elementID);
                    _datas.Remove(data.elementID);
                    return;
                }
                _dict[data.elementID] = count;
                _datas[data.elementID] = data;
            }

            /// <summary>
            /// 0 for an element not on the cell.
            /// </summary>
            internal int Count(ElementData data)
            {
                return _dict.TryGetValue(data.elementID, out int count) ? count : 0;
            }
        }

        public delegate void DataUpdatedEvent(ElementData data, float quantityDifference);
        public delegate void SquareUpdatedEvent(Vector2Int square, ElementData[] elementDatas);

        #endregion

        #region Fields

        /// <summary>
        /// The grid's dimensions come from these two; change them only through WorldSize and
        /// SetCellSize, which rebuild it.
        /// </summary>
        [SerializeField] private Vector2 _worldSize = new Vector2(100, 100);
        [SerializeField] private float _cellSize = 1f;

        /// <summary>
        /// Surfaces the rain runs off, with their areas: every element of a water drainage group (above 0).
        /// </summary>
        public KeyValuePair<ElementData, float>[] _drainageData = new KeyValuePair<ElementData, float>[0];

        private readonly Dictionary<ElementData, float> _elementQuantities = new Dictionary<ElementData, float>();
        private readonly Dictionary<Vector2Int, List<ID>> _logGrid = new Dictionary<Vector2Int, List<ID>>();
        private ExistanceGrid[,] _existanceGrid;

        public event DataUpdatedEvent OnDataUpdated;
        public event SquareUpdatedEvent OnSquareUpdated;

        #endregion

        #region Properties

        /// <summary>
        /// Size of the map in metres (x, z).
        /// </summary>
        public Vector2 WorldSize
        {
            get => _worldSize;
            // Rebuilds the grid empty; element quantities and the log grid are kept.
            set
            {
                _worldSize = value;
                CreateExistanceGrid();
            }
        }

        public float CellSize => _cellSize;

        /// <summary>
        /// The elements built on each cell, as noted for the game's log.
        /// </summary>
        public Dictionary<Vector2Int, List<ID>> LogGrid => _logGrid;

        /// <summary>
        /// Built on first read, so it is ready even if read before Awake.
        /// </summary>
        public ExistanceGrid[,] GetExistanceGrid
        {
            get
            {
                if (_existanceGrid == null)
                {
                    CreateExistanceGrid();
                }
                return _existanceGrid;
            }
        }

        #endregion

        private void Awake()
        {
            if (_existanceGrid == null)
            {
                CreateExistanceGrid();
            }
        }

        #region Public Methods

        /// <summary>
        /// Rebuilds the grid empty, as setting WorldSize does.
        /// </summary>
        public void SetCellSize(float cellSize)
        {
            _cellSize = cellSize;
            CreateExistanceGrid();
        }

        /// <summary>
        /// Changes the built quantity of an element. Silent changes are not raised to the simulation
        /// (the ground given up under the elements found on the map at start).
        /// </summary>
        public void UpdateElementQuantity(ElementData data, float quantityDifference, bool silent = false)
        {
            // A null element is ignored.
            if (data == null)
            {
                return;
            }
            // Quantities are keyed by ElementData, so two data objects with the same ID stay apart
            // here and are summed only in SimpleList. An unknown element starts from 0.
            _elementQuantities.TryGetValue(data, out float quantity);
            _elementQuantities[data] = quantity + quantityDifference;
            UpdateDrainageData();

            if (!silent)
            {
                OnDataUpdated?.Invoke(data, quantityDifference);
            }
        }

        /// <summary>
        /// Sets the count directly and raises no event, unlike Add and Remove; x and y must lie
        /// inside the grid.
        /// </summary>
        public void SetExistanceGrid(int x, int y, ElementData data, int count)
        {
            GetExistanceGrid[x, y].Set(data, count);
        }

        /// <summary>
        /// Each square gets one more part of the element; squares outside the grid are skipped.
        /// </summary>
        public void AddToExistanceGrid(Vector2Int[] squares, ElementData data)
        {
            ChangeExistanceGrid(squares, data, 1);
        }

        public void RemoveFromExistanceGrid(Vector2Int[] squares, ElementData data)
        {
            ChangeExistanceGrid(squares, data, -1);
        }

        /// <summary>
        /// Raises the cells again, with the elements that stand on them, so they are recalculated.
        /// </summary>
        public void UpdateSquares(Vector2Int[] squares)
        {
            foreach (Vector2Int square in squares)
            {
                if (IsInGrid(square))
                {
                    // The field is safe to read here, since IsInGrid has already built the grid.
                    OnSquareUpdated?.Invoke(square, _existanceGrid[square.x, square.y].Elements);
                }
            }
        }

        /// <summary>
        /// Notes which elements were built on which metre of the map, for the game's log.
        /// </summary>
        public void UpdateLogGrid(Vector2Int[] squares, ID id)
        {
            // Adds the ID once per call on each square, so building the same element twice on a
            // square lists it twice.
            foreach (Vector2Int square in squares)
            {
                if (!_logGrid.TryGetValue(square, out List<ID> ids))
                {
                    _logGrid[square] = ids = new List<ID>();
                }
                ids.Add(id);
            }
        }

        public void RemoveFromLogGrid(Vector2Int[] squares, ID id)
        {
            foreach (Vector2Int square in squares)
            {
                // Remove takes out one occurrence only, and the emptied list stays in the
                // dictionary.
                if (_logGrid.TryGetValue(square, out List<ID> ids))
                {
                    ids.Remove(id);
                }
            }
        }

        /// <summary>
        /// Built quantities by element ID.
        /// </summary>
        public List<(ID, float)> SimpleList()
        {
            var totals = new Dictionary<ID, float>();
            foreach (KeyValuePair<ElementData, float> pair in _elementQuantities)
            {
                totals.TryGetValue(pair.Key.elementID, out float total);
                totals[pair.Key.elementID] = total + pair.Value;
            }
            return SimpleList(totals);
        }

        public static List<(ID, T)> SimpleList<T>(Dictionary<ID, T> dictionary)
        {
            var output = new List<(ID, T)>();
            foreach (KeyValuePair<ID, T> pair in dictionary)
            {
                output.Add((pair.Key, pair.Value));
            }
            return output;
        }

        /// <summary>
        /// Area under buildings (their roofs), area of green roofs, and the rest of the map.
        /// </summary>
        public void SplitToBuildingAndNonBuildingAreas(out (float buildingArea, float greenArea, float nonBuildingArea) areas)
        {
            float buildingArea = 0;
            float greenArea = 0;
            foreach ((ID id, float quantity) in SimpleList())
            {
                if (id == ID.Roof)
                {
                    buildingArea += quantity;
                }
                else if (id == ID.greenRoofExtensive || id == ID.greenRoofIntensive)
                {
                    greenArea += quantity;
                }
            }
            // The rest of the map is its area less roof area: a 100 × 100 map with 1,200 m² of
            // roof gives 8,800.
            areas = (buildingArea, greenArea, _worldSize.x * _worldSize.y - buildingArea);
        }

        #endregion

        #region Private Methods

        private void CreateExistanceGrid()
        {
            // Rounds up so a partial cell at the edge still gets one: a 100 m map with 3 m cells
            // gives 34 × 34. Every count the old grid held is dropped.
            _existanceGrid = new ExistanceGrid[Mathf.CeilToInt(_worldSize.x / _cellSize), Mathf.CeilToInt(_worldSize.y / _cellSize)];
            for (int x = 0; x < _existanceGrid.GetLength(0); x++)
            {
                for (int y = 0; y < _existanceGrid.GetLength(1); y++)
                {
                    _existanceGrid[x, y] = new ExistanceGrid();
                }
            }
        }

        /// <summary>
        /// difference is +1 or -1. Every square in the grid is raised, even when its count stays at
        /// 0.
        /// </summary>
        private void ChangeExistanceGrid(Vector2Int[] squares, ElementData data, int difference)
        {
            foreach (Vector2Int square in squares)
            {
                if (!IsInGrid(square))
                {
                    continue;
                }
                ExistanceGrid cell = GetExistanceGrid[square.x, square.y];
                cell.Set(data, cell.Count(data) + difference);
                OnSquareUpdated?.Invoke(square, cell.Elements);
            }
        }

        private bool IsInGrid(Vector2Int square)
        {
            // Goes through GetExistanceGrid, so a check also creates the grid if it is missing.
            return square.x >= 0 && square.y >= 0 && square.x < GetExistanceGrid.GetLength(0) && square.y < GetExistanceGrid.GetLength(1);
        }

        /// <summary>
        /// Rebuilt from scratch on every quantity change; elements at 0 or below drop out.
        /// </summary>
        private void UpdateDrainageData()
        {
            var drainage = new List<KeyValuePair<ElementData, float>>();
            foreach (KeyValuePair<ElementData, float> pair in _elementQuantities)
            {
                if (pair.Key.WaterInterceptionGroup > 0 && pair.Value > 0)
                {
                    drainage.Add(pair);
                }
            }
            _drainageData = drainage.ToArray();
        }

        #endregion
    }
}
