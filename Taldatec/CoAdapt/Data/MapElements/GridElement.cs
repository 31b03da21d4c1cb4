/*
 * Represents a rectangular block of tiles that may contain holes, placed by SetValues with a
 * position, rotation, signed bounds and a flattened hole map. The sign of each bounds component
 * sets the direction in which the block extends, and the hole map decides which tiles count toward
 * its size and its occupied cells.
 */
using Taldatec.CoAdapt.Extensions;
using System;
using UnityEngine;

namespace Taldatec.CoAdapt.Data.MapElements
{
    public class GridElement : MapElement
    {
        private Vector2 _position;
        private float _yRotation;
        private Vector2 _bounds;
        private bool[] _holeMap;
        public Vector2 GetBounds => _bounds;
        public float Rotation => _yRotation;
        public override Vector3 Position => _position.ToVector3Pos();
        /// <summary>
        /// The map is flattened with y varying fastest: tile (x, y) sits at x * |bounds.y| + y, so
        /// the array needs |bounds.x| * |bounds.y| entries.
        /// </summary>
        public bool HasHoleIn(int x, int y)
        {
            return _holeMap[(int)(x * Mathf.Abs(_bounds.y)) + y];
        }
        public bool[] HoleMap => _holeMap;
        public void SetValues(Vector2 position, float yRotation, Vector2 bounds, bool[] map)
        {
            _bounds = bounds;
            _position = position;
            _yRotation = yRotation;
            _holeMap = map;
            // Fires only after all fields are set, which triggers the base one-shot construction
            // effects.
            OnPositionChanged?.Invoke();
        }
        public override Vector2Int[] GetModifiedCellsDiscrete()
        {
            // The array length comes from CalculateSize, so each open tile must fill exactly size
            // by size cells. Offsets are multiplied component-wise by the sign vector. Example:
            // bounds (-2, 1), size 1, no holes and start (5, 5) give cells (5, 5) and (4, 5).
            Vector2Int[] modifiedCells = new Vector2Int[(int)CalculateSize()];
            int modifiedCellIndex = 0;

            Vector2Int startPos = new Vector2Int(Mathf.RoundToInt(Position.x), Mathf.RoundToInt(Position.z));
            Vector2Int gridForward = new Vector2Int(Mathf.RoundToInt(Mathf.Sign(GetBounds.x)), Mathf.RoundToInt(Mathf.Sign(GetBounds.y)));

            for (int i = 0; i < Mathf.Abs(GetBounds.x); i++)
            {
                for (int y = 0; y < Mathf.Abs(GetBounds.y); y++)
                {
                    if (!HasHoleIn(i, y))
                    {
                        for (int x = 0; x < _elementData.size; x++)
                        {
                            for (int z = 0; z < _elementData.size; z++)
                            {
                                modifiedCells[modifiedCellIndex++] = startPos + new Vector2Int(i * (int)_elementData.size + x, y * (int)_elementData.size + z) * gridForward;
                            }
                        }
                    }
                }
            }
            return modifiedCells;
        }
        protected override float CalculateSize()
        {
            // Counts the false entries in the hole map and multiplies by size squared, e.g. 5 open
            // tiles of size 2 give 20.
            return Array.FindAll(HoleMap, (bool hole) => { return !hole; }).Length * Mathf.Pow(_elementData.size, 2);
        }

        protected override bool CheckIfRemovePossible()
        {
            return !InConstruction;
        }
    }
}
