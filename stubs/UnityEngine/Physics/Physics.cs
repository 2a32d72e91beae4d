// Stand-in for UnityEngine.Physics queries: rays and spheres tested against the enabled colliders of active objects.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        public const int AllLayers = ~0;

        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Raycast(origin, direction, out RaycastHit hit, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var hits = RaycastAll(origin, direction, maxDistance, layerMask, queryTriggerInteraction);
            hitInfo = hits.OrderBy(h => h.distance).FirstOrDefault();
            return hits.Length > 0;
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        }

        // One hit per collider, in no particular order (as Unity).
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var hits = new List<RaycastHit>();
            Vector3 dir = direction.normalized;
            if (dir == Vector3.zero)
            {
                return hits.ToArray();
            }
            foreach (var collider in Colliders(layerMask, queryTriggerInteraction))
            {
                if (collider.RaycastShape(origin, dir, out float distance, out Vector3 normal) && distance <= maxDistance)
                {
                    hits.Add(new RaycastHit { point = origin + dir * distance, normal = normal, distance = distance, collider = collider });
                }
            }
            return hits.ToArray();
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Colliders(layerMask, queryTriggerInteraction).Where(c => c.DistanceToShape(position) <= radius).ToArray();
        }

        private static IEnumerable<Collider> Colliders(int layerMask, QueryTriggerInteraction query)
        {
            // UseGlobal hits triggers, as Unity does with Physics.queriesHitTriggers at its
            // default of true; this stub has no such setting.
            return Object.FindObjectsOfType<Collider>().Where(c => c.enabled
                && (layerMask & (1 << c.gameObject.layer)) != 0
                && !(c.isTrigger && query == QueryTriggerInteraction.Ignore));
        }
    }

    /// <summary>
    /// Holds only point, normal, distance and collider; Unity's RaycastHit also gives transform,
    /// rigidbody, triangleIndex and texture coordinates.
    /// </summary>
    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; internal set; }
    }

    public enum QueryTriggerInteraction
    {
        UseGlobal = 0,
        Ignore = 1,
        Collide = 2
    }

    // Passed to OnCollisionEnter; the stand-in sends no collision messages.
    public class Collision
    {
    }
}
