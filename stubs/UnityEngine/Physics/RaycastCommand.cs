// Stand-in for UnityEngine.RaycastCommand and QueryParameters (Unity is not available here): a batch of raycasts
// run at ScheduleBatch, the hits written to the results array (maxHits slots per command, empty slots have no collider).
using Unity.Collections;
using Unity.Jobs;

namespace UnityEngine
{
    public struct QueryParameters
    {
        public int layerMask;
        /// <summary>
        /// Never read in this stub: each collider gives at most one hit even when this is set,
        /// unlike Unity.
        /// </summary>
        public bool hitMultipleFaces;
        public QueryTriggerInteraction hitTriggers;
        public bool hitBackfaces;

        public QueryParameters(int layerMask = Physics.DefaultRaycastLayers, bool hitMultipleFaces = false,
            QueryTriggerInteraction hitTriggers = QueryTriggerInteraction.UseGlobal, bool hitBackfaces = false)
        {
            this.layerMask = layerMask;
            this.hitMultipleFaces = hitMultipleFaces;
            this.hitTriggers = hitTriggers;
            this.hitBackfaces = hitBackfaces;
        }

        public static QueryParameters Default => new QueryParameters(Physics.DefaultRaycastLayers);
    }

    public struct RaycastCommand
    {
        public Vector3 from { get; set; }
        public Vector3 direction { get; set; }
        public float distance { get; set; }
        public QueryParameters queryParameters { get; set; }

        public RaycastCommand(Vector3 from, Vector3 direction, QueryParameters queryParameters, float distance = float.MaxValue)
        {
            this.from = from;
            this.direction = direction;
            this.queryParameters = queryParameters;
            this.distance = distance;
        }

        /// <summary>
        /// Unlike Unity, which runs the batch as a job, this stub waits on dependsOn, runs every
        /// ray at once and returns a default handle; minCommandsPerJob is ignored.
        /// </summary>
        public static JobHandle ScheduleBatch(NativeArray<RaycastCommand> commands, NativeArray<RaycastHit> results, int minCommandsPerJob, int maxHits,
            JobHandle dependsOn = default)
        {
            dependsOn.Complete();
            maxHits = maxHits < 1 ? 1 : maxHits;
            bool backfaces = Physics.queriesHitBackfaces;
            for (int i = 0; i < commands.Length; i++)
            {
                RaycastCommand command = commands[i];
                Physics.queriesHitBackfaces = command.queryParameters.hitBackfaces;
                var sweep = new Sweep { Kind = ShapeKind.Ray, Origin = command.from, Direction = command.direction.normalized, MaxDistance = command.distance };
                var hits = Physics.Query(sweep, command.queryParameters.layerMask, command.queryParameters.hitTriggers);
                for (int k = 0; k < maxHits && i * maxHits + k < results.Length; k++)
                {
                    results[i * maxHits + k] = k < hits.Count ? hits[k] : default;
                }
            }
            Physics.queriesHitBackfaces = backfaces;
            return default;
        }
    }
}
