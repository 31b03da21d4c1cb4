/*
 * Represents a line element built from a list of 2D points, drawn with a top renderer on this
 * object and a bottom renderer on its first child. It extends the base construction visuals so
 * that the bottom renderer's materials are swapped and restored too. Its size is the total
 * polyline length, and its occupied cells are the grid cells near the first segment, within a
 * fixed line width.
 */
using Taldatec.CoAdapt.Extensions;
using System.Collections.Generic;
using UnityEngine;

namespace Taldatec.CoAdapt.Data.MapElements
{
    public class LineElement : MapElement
    {
        private Vector2[] _points;
        private Material[] _bottomSharedMaterials;
        protected MeshRenderer _bottomRenderer;
        public override Vector3 Position => _points[0].ToVector3Pos();
        public Vector2[] Points => _points;
        public Mesh TopMesh => GetComponent<MeshFilter>().mesh;
        public Mesh BottomMesh => transform.GetChild(0).GetComponent<MeshFilter>().mesh;

        protected override void Awake()
        {
            base.Awake();
            // The bottom renderer is looked up on the first child, then on that child's
            // descendants. If neither has one, a warning is logged and the bottom materials stay
            // uncached.
            if (transform.GetChild(0).TryGetComponent(typeof(MeshRenderer), out Component component))
            {
                _bottomRenderer = (MeshRenderer)component;
            }
            else
            {
                MeshRenderer tempRenderer = transform.GetChild(0).GetComponentInChildren<MeshRenderer>();
                if (tempRenderer != null)
                {
                    _bottomRenderer = tempRenderer;
                }
                else
                {
                    Debug.LogWarning("Line Map element has no mesh renderers!");
                    return;
                }
            }
            _bottomSharedMaterials = _bottomRenderer.sharedMaterials;
        }
        public void SetPoints(Vector2[] list)
        {
            _points = list;
            // Triggers the base one-shot construction effects once the points are known.
            OnPositionChanged?.Invoke();
        }
        /// <summary>
        /// Swaps every slot of both the top and the bottom renderer to the construction material,
        /// with no check of the construction flag, and creates the effects icon once.
        /// </summary>
        protected override void SpawnConstructionEffects()
        {
            OnPositionChanged -= SpawnConstructionEffects;

            Material[] newUsedMaterials = new Material[_renderer.sharedMaterials.Length];
            for (int i = 0; i < newUsedMaterials.Length; i++)
            {
                newUsedMaterials[i] = _constructionMaterial;
            }

            _renderer.sharedMaterials = newUsedMaterials;

            Material[] bottomConstructionMaterials = new Material[_bottomRenderer.sharedMaterials.Length];
            for (int i = 0; i < bottomConstructionMaterials.Length; i++)
            {
                bottomConstructionMaterials[i] = _constructionMaterial;
            }
            _bottomRenderer.sharedMaterials = bottomConstructionMaterials;

            if (_constructionEffectsPrefab != null && _constructionEffects == null)
            {
                _constructionEffects = Instantiate(_constructionEffectsPrefab, transform);

                Vector3 effectsPosition = TopMesh.bounds.center;
                // Lifts the icon above the top mesh bounds by half their height plus the full
                // bottom mesh height plus 0.75 units.
                effectsPosition.y += TopMesh.bounds.size.y / 2f + BottomMesh.bounds.size.y + 0.75f;
                _constructionEffects.transform.position = effectsPosition;
            }
        }
        protected override void EndConstructionEffects()
        {
            base.EndConstructionEffects();
            // Bottom materials come back from the copy cached in Awake.
            _bottomRenderer.sharedMaterials = _bottomSharedMaterials;
        }
        public override Vector2Int[] GetModifiedCellsDiscrete()
        {
            List<Vector2Int> modifiedCells = new List<Vector2Int>();
            float lineWidth = 0.6f;
            // Half of (sqrt(2) + 1) times the line width; with 0.6 this is about 0.724, the
            // distance below which a cell counts.
            float width = (Mathf.Sqrt(2f) * 1f + 1f) / 2 * lineWidth;

            // Only the first two points are used. The scan box runs from the floored minimum to
            // one past the ceiled maximum, and maxCorner is turned into the box's size. Example:
            // points (0, 0) and (3, 0) give a 4 by 1 box, and all four cells lie on the line.
            Vector2Int minCorner = new Vector2Int(Mathf.FloorToInt(Mathf.Min(_points[0].x, _points[1].x)), Mathf.FloorToInt(Mathf.Min(_points[0].y, _points[1].y)));
            Vector2Int maxCorner = new Vector2Int(Mathf.CeilToInt(Mathf.Max(_points[0].x, _points[1].x)) + 1, Mathf.CeilToInt(Mathf.Max(_points[0].y, _points[1].y)) + 1) - minCorner;

            for (int x = 0; x < maxCorner.x; x++)
            {
                for (int y = 0; y < maxCorner.y; y++)
                {
                    Vector2Int cell = new Vector2Int(x, y) + minCorner;
                    // The distance is to the infinite line through the two points, so only the box
                    // keeps the cells near the segment.
                    if (PointToLineDist(cell, _points[0], _points[1]) < width)
                    {
                        modifiedCells.Add(cell);
                    }
                }
            }

            return modifiedCells.ToArray();
        }
        protected override float CalculateSize()
        {
            // Sums each segment's length, e.g. (0, 0), (3, 4), (3, 10) gives 5 + 6 = 11; a single
            // point gives 0.
            float sumDistanceInLine = 0;
            for (int i = 0; i < _points.Length - 1; i++)
            {
                sumDistanceInLine += Vector2.Distance(_points[i], _points[i + 1]);
            }
            return sumDistanceInLine;
        }
        protected override bool CheckIfRemovePossible()
        {
            return !InConstruction;
        }
        private void CheckIfEmpty()
        {
            if (_points != null)
                throw new System.InvalidOperationException("Trying to assign points to non empty line");
        }
        /// <summary>
        /// Perpendicular distance from p0 to the line through p1 and p2, found as the cross product
        /// magnitude over the segment length. If p1 equals p2, both parts are zero and the result
        /// is NaN. No comparison with NaN succeeds, so no cells are returned.
        /// </summary>
        private float PointToLineDist(Vector2Int p0, Vector2 p1, Vector2 p2)
        {
            return Mathf.Abs((p2.x - p1.x) * (p1.y - p0.y) - (p1.x - p0.x) * (p2.y - p1.y)) / Mathf.Sqrt(Mathf.Pow(p2.x - p1.x, 2) + Mathf.Pow(p2.y - p1.y, 2));
        }
    }
}
