/*
 * Represents an element fixed to a single snapped point with a rotation. Its size is the element's
 * size value, its discrete footprint is the one cell at the rounded position, and its broader
 * footprint is every grid cell within the element size of the point.
 */
using Taldatec.CoAdapt.Extensions;
using System;
using UnityEngine;

namespace Taldatec.CoAdapt.Data.MapElements
{
    /// <summary>
    /// Point Elements are elements that can only be snapped to a point
    /// They are initialized as a single unity of the element size
    /// </summary>
    public class PointElement : MapElement
    {
        private Vector2 _position;
        private float _yRotation;

        public override Vector3 Position => _position.ToVector3Pos();
        public float Rotation => _yRotation;
        public void SetPositionAndRotation(Vector2 position, float rotation)
        {
            // A zero position counts as unset, so an element placed at the origin can be assigned
            // again; any other position can be set only once.
            if (_position != Vector2.zero)
                throw new InvalidOperationException("Cant assign position to initialized point element");
            _position = position;
            _yRotation = rotation;
            OnPositionChanged?.Invoke();
        }
        public override Vector2Int[] GetModifiedCells()
        {
            MapData data = FindAnyObjectByType<MapData>();
            // Cell range covering size world units on each side of the point, clamped to the grid.
            // Example: position (10, 10), size 1 and CellSize 2 give cells 4 to 6 on each axis,
            // nine cells in all.
            Vector2Int botLeft = new Vector2Int(Mathf.Max(0,Mathf.FloorToInt(
                (_position.x - _elementData.size) / data.CellSize)),Mathf.Max(0,Mathf.FloorToInt(
                (_position.y - _elementData.size) / data.CellSize)));
            Vector2Int topRight = new Vector2Int(Mathf.Min(Mathf.CeilToInt(data.WorldSize.x / data.CellSize) - 1, Mathf.CeilToInt(
                (_position.x + _elementData.size) / data.CellSize)), Mathf.Min(Mathf.CeilToInt(data.WorldSize.y / data.CellSize) - 1,Mathf.CeilToInt(
                (_position.y + _elementData.size) / data.CellSize)));
            Vector2Int[] modifiedCells = new Vector2Int[(topRight.x - botLeft.x + 1) * (topRight.y - botLeft.y + 1)];
            for (int i = botLeft.x, index = 0; i <= topRight.x; i++)
            {
                for (int z = botLeft.y; z <= topRight.y; z++, index++)
                {
                    modifiedCells[index] = new Vector2Int(i, z);
                }
            }
            // Keeps only cells with non-negative indices below WorldSize on each axis.
            modifiedCells = Array.FindAll(modifiedCells, (Vector2Int cell) => { return cell.x >= 0 && cell.y >= 0 && cell.x < data.WorldSize.x && cell.y < data.WorldSize.y; });
            return modifiedCells;
        }
        public override Vector2Int[] GetModifiedCellsDiscrete()
        {
            // Rounds the 3D position's x and z to one cell.
            Vector2Int v2 = new Vector2Int(Mathf.RoundToInt(Position.x), Mathf.RoundToInt(Position.z));
            return new Vector2Int[] { v2 };
        }
        protected override float CalculateSize()
        {
            return _elementData.size;
        }
        protected override bool CheckIfRemovePossible()
        {
            return !InConstruction;
        }
    }
}
