using Taldatec.CoAdapt.Extensions;
using UnityEngine;

namespace Taldatec.CoAdapt.MapEditor
{
    /// <summary>
    /// The line the cutting tool draws over an area: its start follows the pointer until accepted, then its end
    /// does. Once both ends are accepted the area is cut along the upright plane through the line.
    /// </summary>
    public class CutIndicator : MonoBehaviour
    {
        /// <summary>
        /// Shortest level length accepted for the line; PlaneNormal needs a level direction.
        /// </summary>
        private const float MIN_LENGTH = 0.1f;

        public delegate void PlacedEvent();
        public event PlacedEvent OnFullyPlaced;

        [SerializeField] private Transform _startPoint;
        [SerializeField] private Transform _endPoint;
        [SerializeField] private Transform _line;
        [SerializeField] private Material _cutMaterial;

        private MeshRenderer _elementRenderer;
        private Material[] _elementMaterials;
        private bool _startPlaced;
        private bool _fullyPlaced;

        public bool FullyPlaced => _fullyPlaced;

        /// <summary>The end being placed: the start until it is accepted, then the end.</summary>
        public Vector3 Position
        {
            get => _startPlaced ? _endPoint.position : _startPoint.position;
            // Until the start is accepted both ends move together, so the line has zero length;
            // after that only the end moves. Ignored once fully placed.
            set
            {
                if (_fullyPlaced)
                    return;
                if (!_startPlaced)
                    _startPoint.position = value;
                _endPoint.position = value;
                UpdateLine();
            }
        }

        public Vector3 CutWorldPosition => (_startPoint.position + _endPoint.position) * 0.5f;

        /// <summary>Level, across the line: the normal of the upright cut plane.</summary>
        public Vector3 PlaneNormal => Vector3.Cross(Vector3.up, (_endPoint.position - _startPoint.position).ToFlat3()).normalized;

        /// <summary>
        /// Clears both steps and leaves a zero-length line at the current start.
        /// </summary>
        public void ResetPlacement()
        {
            _startPlaced = false;
            _fullyPlaced = false;
            Position = _startPoint.position;
        }

        /// <summary>Starts the line over the middle of the element to cut.</summary>
        public void SetElement(GameObject element)
        {
            if (element.TryGetComponent(out Collider collider))
                Position = collider.bounds.center;
        }

        /// <summary>
        /// The first call fixes the start. The second fixes the end and raises OnFullyPlaced, but
        /// only when the level length is at least MIN_LENGTH; otherwise it does nothing.
        /// </summary>
        public void AcceptPosition()
        {
            if (_fullyPlaced)
                return;
            if (!_startPlaced)
            {
                _startPlaced = true;
                return;
            }
            if ((_endPoint.position - _startPoint.position).ToFlat3().magnitude < MIN_LENGTH)
                return;
            _fullyPlaced = true;
            OnFullyPlaced?.Invoke();
        }

        /// <summary>Shows the element in the cut material until RevertMaterial.</summary>
        public void SwitchMaterial(GameObject element)
        {
            // Restores any element shown before, so only one element is in the cut material at a
            // time.
            RevertMaterial();
            if (_cutMaterial == null || !element.TryGetComponent(out _elementRenderer))
                return;
            // Shared materials are kept and swapped, so no material instances are created.
            _elementMaterials = _elementRenderer.sharedMaterials;
            Material[] materials = new Material[_elementMaterials.Length];
            for (int i = 0; i < materials.Length; i++)
                materials[i] = _cutMaterial;
            _elementRenderer.sharedMaterials = materials;
        }

        public void RevertMaterial()
        {
            if (_elementRenderer != null && _elementMaterials != null)
                _elementRenderer.sharedMaterials = _elementMaterials;
            _elementRenderer = null;
            _elementMaterials = null;
        }

        private void UpdateLine()
        {
            if (_line == null)
                return;
            Vector3 direction = _endPoint.position - _startPoint.position;
            _line.position = CutWorldPosition;
            // Only the z scale is the line's length. A zero-length line has no direction to look
            // along, so its rotation is left as it is.
            _line.localScale = new Vector3(_line.localScale.x, _line.localScale.y, direction.magnitude);
            if (direction != Vector3.zero)
                _line.rotation = Quaternion.LookRotation(direction);
        }
    }
}
