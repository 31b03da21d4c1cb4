// Stand-in for UnityEngine.Plane (Unity is not available here): the plane dot(normal, p) + distance = 0 with the members the game calls.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Plane
    {
        private Vector3 _normal;
        private float _distance;

        public Plane(Vector3 inNormal, float d)
        {
            _normal = inNormal.normalized;
            _distance = d;
        }

        // Through three points; the normal follows the winding a, b, c (left-handed, as Unity).
        public Plane(Vector3 a, Vector3 b, Vector3 c)
        {
            _normal = Vector3.Cross(b - a, c - a).normalized;
            _distance = -Vector3.Dot(_normal, a);
        }

        public Vector3 normal
        {
            get => _normal;
            set => _normal = value;
        }

        public float GetDistanceToPoint(Vector3 point) => Vector3.Dot(_normal, point) + _distance;

        // True when the point is on the side the normal points to.
        public bool GetSide(Vector3 point) => GetDistanceToPoint(point) > 0f;

        // Distance along the ray to the plane; false when parallel or behind the origin (enter is then 0 or negative).
        public bool Raycast(Ray ray, out float enter)
        {
            float along = Vector3.Dot(ray.direction, _normal);
            float toPlane = -GetDistanceToPoint(ray.origin);
            if (Math.Abs(along) < 1e-6f)
            {
                enter = 0f;
                return false;
            }
            enter = toPlane / along;
            return enter > 0f;
        }

        public override string ToString() => "(normal:" + _normal + ", distance:" + _distance.ToString("F1", System.Globalization.CultureInfo.InvariantCulture) + ")";
    }
}
