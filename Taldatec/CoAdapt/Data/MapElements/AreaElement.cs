/*
 * Represents a polygon area on the map whose shape comes from the attached MeshFilter mesh, with
 * an optional outline of 2D points called the circuit. Data and circuit are assigned once through
 * SetData, which then raises the base class's position-changed callback. Size is the mesh's
 * triangle area corrected by the outline perimeter. Removal is refused while the area is under
 * construction or tagged Ground.
 */
using Taldatec.CoAdapt.Utilities;
using System;
using UnityEngine;

namespace Taldatec.CoAdapt.Data.MapElements
{
    public class AreaElement : MapElement
    {
        private Vector2[] _circuit;

        /// <summary>
        /// Mesh.bounds is in the mesh's local space, so this center, and Position built on it, are
        /// local coordinates.
        /// </summary>
        public Vector3 Center => Mesh.bounds.center;
        public Vector2[] Circuit => _circuit;
        public Mesh Mesh => GetComponent<MeshFilter>().mesh;
        public override Vector3 Position => Center;

        public void SetData(ElementData data, Vector2[] circuit)
        {
            // Data can be assigned only once per instance; a second call throws before anything
            // changes.
            if(_elementData != null)
            {
                throw new System.InvalidOperationException("Trying to assign data to non empty area element");
            }

            _elementData = data;
            _circuit = circuit;
            OnPositionChanged?.Invoke();
        }

        protected override float CalculateSize()
        {
            Mesh mesh = Mesh;
            float areaSize = MapEditorUtilities.CalculateMeshArea(mesh.vertices, mesh.triangles) - CalculateWallArea();
            // Example: a mesh area of 120 and a circuit perimeter of 20 give (120 - 20) / 2 = 50;
            // with no circuit the full 120 is returned.
            areaSize = _circuit == null || _circuit.Length == 0 ? areaSize : areaSize / 2;
            return areaSize;
        }

        protected override bool CheckIfRemovePossible()
        {
            if (InConstruction || gameObject.CompareTag("Ground"))
                return false;

            return true;
        }

        private (float, float, float) GetArms(Vector3 point1, Vector3 point2, Vector3 point3)
        {
            return (Vector3.Distance(point1, point2),
                Vector3.Distance(point1, point3), Vector3.Distance(point2, point3));
        }

        private float GetArea((float, float, float) triangle)
        {
            // This is Heron's formula. On a degenerate triangle, rounding can make the product
            // negative, and the NaN from its square root is reported as 0.
            float s = (triangle.Item1 + triangle.Item2 + triangle.Item3) / 2;
            float area = Mathf.Sqrt(s * (s - triangle.Item1) * (s - triangle.Item2) * (s - triangle.Item3));
            if (float.IsNaN(area))
            {
                return 0;
            }
            return area;
        }

        private float CalculateWallArea()
        {
            if (_circuit == null || _circuit.Length == 0)
            {
                return 0;
            }

            float distance = 0;
            for (int i = 0; i < _circuit.Length - 1; i++)
            {
                distance += Vector2.Distance(_circuit[i], _circuit[i + 1]);
            }

            // Adds the closing edge from the last point back to the first. A 4 by 3 rectangle
            // gives 4 + 3 + 4 + 3 = 14, and a single point gives 0.
            distance += Vector2.Distance(_circuit[^1], _circuit[0]);

            return distance * 1f;
        }

        private void CheckIfEmpty()
        {
            if(_circuit != null)
            {
                throw new InvalidOperationException("Trying to assign circuit to non empty area");
            }
        }
    }
}
