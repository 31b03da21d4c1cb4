// Stand-in for UnityEngine.Transform (Unity is not available here): the hierarchy, local and world
// position, rotation and scale, and the conversions between them.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space { World, Self }

    public class Transform : Component, IEnumerable
    {
        private Transform _parent;
        internal List<Transform> _children = new List<Transform>();
        private Vector3 _localPosition = Vector3.zero;
        private Quaternion _localRotation = Quaternion.identity;
        private Vector3 _localScale = Vector3.one;
        // Changes to any transform so far: the world matrix kept here is made again after one.
        private static int _changes;
        private int _matrixChanges = -1;
        private Matrix4x4 _localToWorld;

        public bool hasChanged { get; set; }

        public Vector3 localPosition { get => _localPosition; set { _localPosition = value; hasChanged = true; _changes++; } }
        public Quaternion localRotation { get => _localRotation; set { _localRotation = value; hasChanged = true; _changes++; } }
        public Vector3 localScale { get => _localScale; set { _localScale = value; hasChanged = true; _changes++; } }

        public Vector3 position
        {
            get => _parent == null ? _localPosition : _parent.localToWorldMatrix.MultiplyPoint3x4(_localPosition);
            set => localPosition = _parent == null ? value : _parent.worldToLocalMatrix.MultiplyPoint3x4(value);
        }

        public Quaternion rotation
        {
            get => _parent == null ? _localRotation : _parent.rotation * _localRotation;
            set => localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }

        public Vector3 lossyScale
        {
            get
            {
                Vector3 s = _localScale;
                // Scales are multiplied axis by axis, ignoring rotation. Unity derives lossyScale
                // from the rotated and scaled matrix, so the two differ under a rotated parent
                // with non-uniform scale.
                return _parent == null ? s : Vector3.Scale(_parent.lossyScale, s);
            }
        }

        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Vector3 right => rotation * Vector3.right;

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                if (_matrixChanges != _changes)
                {
                    Matrix4x4 local = Matrix4x4.TRS(_localPosition, _localRotation, _localScale);
                    _localToWorld = _parent == null ? local : _parent.localToWorldMatrix * local;
                    _matrixChanges = _changes;
                }
                return _localToWorld;
            }
        }

        public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;

        public Transform parent
        {
            get => _parent;
            set => SetParent(value, true);
        }

        public Transform root => _parent == null ? this : _parent.root;
        public int childCount => _children.Count;

        public void SetParent(Transform newParent) => SetParent(newParent, true);

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            if (newParent == _parent)
            {
                return;
            }
            bool wasActive = gameObject.activeInHierarchy;
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Vector3 worldScale = lossyScale;
            if (newParent == null)
            {
                gameObject._scene = root.gameObject._scene;
            }
            _parent?._children.Remove(this);
            _parent = newParent;
            _parent?._children.Add(this);
            _changes++;
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
                Vector3 parentScale = _parent == null ? Vector3.one : _parent.lossyScale;
                localScale = new Vector3(Divide(worldScale.x, parentScale.x), Divide(worldScale.y, parentScale.y), Divide(worldScale.z, parentScale.z));
            }
            if (wasActive != gameObject.activeInHierarchy)
            {
                Engine.OnActivationChanged(gameObject, gameObject.activeInHierarchy);
            }
        }

        private static float Divide(float a, float b) => b == 0f ? a : a / b;

        internal void CopyLocalFrom(Transform other)
        {
            _localPosition = other._localPosition;
            _localRotation = other._localRotation;
            _localScale = other._localScale;
            _changes++;
        }

        internal void ReplaceWith(Transform replacement)
        {
            replacement.gameObject = gameObject;
            replacement.CopyLocalFrom(this);
            replacement._parent = _parent;
            replacement._children = _children;
            if (_parent != null)
            {
                _parent._children[_parent._children.IndexOf(this)] = replacement;
            }
            foreach (Transform child in _children)
            {
                child._parent = replacement;
            }
            _changes++;
            gameObject.ReplaceTransform(replacement);
        }

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }

        public Transform GetChild(int index) => _children[index];

        /// <summary>
        /// A root object reports 0 here. Unity gives its index among the scene's root objects.
        /// </summary>
        public int GetSiblingIndex() => _parent == null ? 0 : _parent._children.IndexOf(this);

        public void SetSiblingIndex(int index)
        {
            // A root object is not reordered here. Unity moves it among the scene's root objects.
            if (_parent == null)
            {
                return;
            }
            _parent._children.Remove(this);
            _parent._children.Insert(Mathf.Clamp(index, 0, _parent._children.Count), this);
        }

        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        /// <summary>Finds a child by name, or by a path of names separated by '/'.</summary>
        public Transform Find(string path)
        {
            Transform current = this;
            foreach (string part in path.Split('/'))
            {
                current = current?._children.Find(c => c.name == part);
            }
            return current;
        }

        public Vector3 TransformPoint(Vector3 point) => localToWorldMatrix.MultiplyPoint3x4(point);
        public Vector3 InverseTransformPoint(Vector3 point) => worldToLocalMatrix.MultiplyPoint3x4(point);
        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;

        public void Rotate(Vector3 eulers, Space relativeTo = Space.Self)
        {
            Quaternion delta = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self)
            {
                localRotation = _localRotation * delta;
            }
            else
            {
                rotation = delta * rotation;
            }
        }

        public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);

        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            Vector3 direction = worldPosition - position;
            if (direction != Vector3.zero)
            {
                rotation = Quaternion.LookRotation(direction, worldUp);
            }
        }

        public IEnumerator GetEnumerator() => _children.ToArray().GetEnumerator();
    }
}
