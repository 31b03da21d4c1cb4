// Stand-in for UnityEngine.Physics, RaycastHit and QueryTriggerInteraction (Unity is not available here): a plain
// physics that answers ray, sphere and box queries against the enabled colliders of the active objects.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction
    {
        UseGlobal,
        Ignore,
        Collide
    }

    /// <summary>
    /// Unity's hit also carries transform, rigidbody, triangle index and texture coordinates; this
    /// stub carries only point, normal, distance and collider.
    /// </summary>
    public struct RaycastHit
    {
        internal Collider _collider;

        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider => _collider;
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;

        public static bool queriesHitTriggers { get; set; } = true;
        public static bool queriesHitBackfaces { get; set; }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return First(Line(ShapeKind.Ray, origin, direction, maxDistance), layerMask, queryTriggerInteraction, out hitInfo);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        }

        /// <summary>As Unity's, the single cast skips colliders that the sphere already touches at its start.</summary>
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            Sweep s = Line(ShapeKind.Sphere, origin, direction, maxDistance);
            s.Radius = radius;
            return First(s, layerMask, queryTriggerInteraction, out hitInfo);
        }

        /// <summary>Every collider met; those touched at the start have distance 0, point zero and the normal against the cast.</summary>
        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            Sweep s = Line(ShapeKind.Sphere, origin, direction, maxDistance);
            s.Radius = radius;
            return Query(s, layerMask, queryTriggerInteraction).ToArray();
        }

        public static RaycastHit[] BoxCastAll(Vector3 center, Vector3 halfExtents, Vector3 direction, Quaternion orientation, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            Sweep s = Line(ShapeKind.Box, center, direction, maxDistance);
            s.Box = new OrientedBox(center, halfExtents, orientation);
            return Query(s, layerMask, queryTriggerInteraction).ToArray();
        }

        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask = AllLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Query(BoxAt(center, halfExtents, orientation), layerMask, queryTriggerInteraction).Select(h => h.collider).ToArray();
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Query(SphereAt(position, radius), layerMask, queryTriggerInteraction).Select(h => h.collider).ToArray();
        }

        public static bool CheckBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Query(BoxAt(center, halfExtents, orientation), layerMask, queryTriggerInteraction, true).Count > 0;
        }

        public static bool CheckSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Query(SphereAt(position, radius), layerMask, queryTriggerInteraction, true).Count > 0;
        }

        private static Sweep Line(ShapeKind kind, Vector3 origin, Vector3 direction, float maxDistance)
        {
            return new Sweep { Kind = kind, Origin = origin, Direction = direction.normalized, MaxDistance = direction.sqrMagnitude > 0f ? maxDistance : 0f };
        }

        private static Sweep SphereAt(Vector3 position, float radius) => new Sweep { Kind = ShapeKind.Sphere, Origin = position, Radius = radius };

        private static Sweep BoxAt(Vector3 center, Vector3 halfExtents, Quaternion orientation)
        {
            return new Sweep { Kind = ShapeKind.Box, Origin = center, Box = new OrientedBox(center, halfExtents, orientation) };
        }

        private static bool First(Sweep s, int layerMask, QueryTriggerInteraction interaction, out RaycastHit hit)
        {
            hit = Query(s, layerMask, interaction).FirstOrDefault(h => s.Kind == ShapeKind.Ray || h.distance > 0f);
            return hit.collider != null;
        }

        internal static IEnumerable<Collider> Colliders(int layerMask, QueryTriggerInteraction interaction)
        {
            bool triggers = interaction == QueryTriggerInteraction.Collide || (interaction == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
            List<GameObject> objects = Engine.ObjectList;
            for (int i = 0; i < objects.Count; i++)
            {
                GameObject go = objects[i];
                if ((layerMask & (1 << go.layer)) != 0 && go.activeInHierarchy)
                {
                    foreach (Collider c in go.GetComponents<Collider>())
                    {
                        if (c.enabled && (triggers || !c.isTrigger))
                        {
                            yield return c;
                        }
                    }
                }
            }
        }

        /// <summary>The hits of the query sorted by distance, at most one per collider.</summary>
        internal static List<RaycastHit> Query(in Sweep s, int layerMask, QueryTriggerInteraction interaction, bool firstOnly = false)
        {
            var hits = new List<RaycastHit>();
            Vector3 grow = s.Extents + Vector3.one * 1e-4f;
            foreach (Collider c in Colliders(layerMask, interaction))
            {
                Bounds b = c.bounds;
                b.extents += grow;
                if (!Geometry.RayBounds(s.Origin, s.Direction, s.MaxDistance, b) || !c.Cast(s, out float distance, out Vector3 point, out Vector3 normal))
                {
                    continue;
                }
                if (distance <= 0f && s.Kind != ShapeKind.Ray)
                {
                    point = Vector3.zero;
                    normal = -s.Direction;
                }
                hits.Add(new RaycastHit { _collider = c, point = point, normal = normal, distance = distance });
                if (firstOnly)
                {
                    break;
                }
            }
            // Unity leaves the order of its cast-all results undefined; this stub always sorts
            // them by distance, so SphereCastAll and BoxCastAll come back nearest first.
            hits.Sort((x, y) => x.distance.CompareTo(y.distance));
            return hits;
        }
    }
}
