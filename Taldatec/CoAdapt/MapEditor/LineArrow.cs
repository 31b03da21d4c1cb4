/*
 * Draws a straight arrow as two end markers joined by a cube stretched between them, tinted green
 * or red to show availability. SetStartPoint collapses both markers onto one point, and each later
 * SetEndPoint moves the end marker and re-stretches the cube, so a placement begins with
 * SetStartPoint. The read-only properties expose the cube as an oriented box (center, half size,
 * rotation) along with the marker positions.
 */
using UnityEngine;
using Taldatec.CoAdapt.Extensions;

namespace Taldatec.CoAdapt.MapEditor
{
    public class LineArrow : MonoBehaviour
    {
        [SerializeField] private Transform _startLine;
        [SerializeField] private Transform _endLine;
        [SerializeField] private Transform _middleCube;

        [SerializeField] private MeshRenderer _startMesh;
        [SerializeField] private MeshRenderer _endMesh;
        [SerializeField] private MeshRenderer _middleMesh;

        public Vector3 StartPosition => _startLine.position;
        public Vector3 EndPosition => _endLine.position;
        public Vector3 RightVector => _middleCube.right;
        public Vector3 Center => _middleCube.position;
        /// <summary>
        /// Half of localScale, so this matches the cube's world half extents only while its parents
        /// carry no scale.
        /// </summary>
        public Vector3 HalfSize => _middleCube.localScale * 0.5f;
        public Quaternion Orientation => _middleCube.rotation;

        public void SetStartPoint(Vector3 startPoint)
        {
            _startLine.position = startPoint;
            _endLine.position = startPoint;
            // Zero depth hides the cube until an end point differs from the start.
            _middleCube.localScale = new Vector3(_middleCube.localScale.x, _middleCube.localScale.y, 0);
        }
        public void SetEndPoint(Vector3 endPoint)
        {
            _endLine.position = endPoint;
            if (_endLine.position == _startLine.position)
            {
                _middleCube.localScale = new Vector3(_middleCube.localScale.x, _middleCube.localScale.y, 0);
                return;
            }
            // Example: start (0,0,0) and end (4,0,0) give center (2,0.5,0) and depth 4. LookAt
            // aims at the end raised by the same 0.5, so the cube's local z runs level toward the
            // end.
            _middleCube.position = (_endLine.position + _startLine.position) * 0.5f + Vector3.up * 0.5f;
            _middleCube.localScale = new Vector3(_middleCube.localScale.x, _middleCube.localScale.y, Vector3.Distance(_startLine.position, _endLine.position));
            _middleCube.LookAt(_endLine.position + Vector3.up * 0.5f);
        }

        public void SetAvailable(bool available)
        {
            _startMesh.material.color = available ? ColorExtension.hollowGreen : ColorExtension.hollowRed;
            _middleMesh.material.color = available ? ColorExtension.hollowGreen : ColorExtension.hollowRed;
            _endMesh.material.color = available ? ColorExtension.hollowGreen : ColorExtension.hollowRed;
        }

        public void GetStartPosition(out Vector3 position)
        {
            position = _startLine.position;
        }
    }
}
