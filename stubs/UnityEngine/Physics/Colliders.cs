// Stand-in for UnityEngine.Collider and its shapes: world-space geometry that Physics queries test against.
using System;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;

        public bool isTrigger { get; set; }

        /// <summary>
        /// Computed from the shape even when the collider is disabled or its object inactive,
        /// unlike Unity, which then gives an empty box.
        /// </summary>
        public Bounds bounds
        {
            get { return WorldBounds(); }
        }

        // Entry distance of a ray (unit direction) from outside the shape; a ray starting inside misses, as in Unity.
        internal virtual bool RaycastShape(Vector3 origin, Vector3 direction, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            return false;
        }

        // Distance from a point to the shape, 0 inside.
        internal virtual float DistanceToShape(Vector3 point)
        {
            return float.PositiveInfinity;
        }

        // Axis-aligned world box of the collider's local box (Bounds.size zero for the bare Collider).
        internal virtual Bounds WorldBounds()
        {
            Bounds local = LocalBox();
            Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue), max = -min;
            for (int i = 0; i < 8; i++)
            {
                Vector3 corner = local.center + new Vector3(
                    (i & 1) == 0 ? -local.size.x / 2 : local.size.x / 2,
                    (i & 2) == 0 ? -local.size.y / 2 : local.size.y / 2,
                    (i & 4) == 0 ? -local.size.z / 2 : local.size.z / 2);
                Vector3 p = transform.TransformPoint(corner);
                min = new Vector3(Math.Min(min.x, p.x), Math.Min(min.y, p.y), Math.Min(min.z, p.z));
                max = new Vector3(Math.Max(max.x, p.x), Math.Max(max.y, p.y), Math.Max(max.z, p.z));
            }
            return new Bounds((min + max) / 2, max - min);
        }

        internal virtual Bounds LocalBox()
        {
            return new Bounds(Vector3.zero, Vector3.zero);
        }

        internal static float MaxAbs(float a, float b)
        {
            return Math.Max(Math.Abs(a), Math.Abs(b));
        }

        internal static bool RaycastSphere(Vector3 origin, Vector3 direction, Vector3 center, float radius, out float distance)
        {
            Vector3 oc = origin - center;
            float b = Vector3.Dot(oc, direction), c = Vector3.Dot(oc, oc) - radius * radius, disc = b * b - c;
            distance = -b - (float)Math.Sqrt(Math.Max(disc, 0f));
            return c > 0f && disc >= 0f && distance >= 0f;
        }

        // Ray against the collider's local box, in the transform's space (world distances are kept, as the map is affine).
        internal bool RaycastLocalBox(Bounds box, Vector3 origin, Vector3 direction, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            Vector3 o = transform.InverseTransformPoint(origin);
            Vector3 d = transform.InverseTransformPoint(origin + direction) - o;
            float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
            int axis = -1;
            bool inside = true;
            for (int i = 0; i < 3; i++)
            {
                float oi = Get(o, i), di = Get(d, i), half = Math.Abs(Get(box.size, i)) / 2, lo = Get(box.center, i) - half, hi = lo + 2 * half;
                inside &= oi > lo && oi < hi;
                if (di == 0f)
                {
                    if (oi < lo || oi > hi)
                    {
                        return false;
                    }
                    continue;
                }
                float t0 = (lo - oi) / di, t1 = (hi - oi) / di;
                if (t0 > t1)
                {
                    (t0, t1) = (t1, t0);
                }
                if (t0 > enter)
                {
                    enter = t0;
                    axis = i;
                }
                exit = Math.Min(exit, t1);
            }
            if (inside || axis < 0 || enter > exit || enter < 0f)
            {
                return false;
            }
            distance = enter;
            Vector3 n = Vector3.zero;
            Set(ref n, axis, Get(d, axis) > 0 ? -1f : 1f);
            normal = (transform.rotation * n).normalized;
            return true;
        }

        internal float DistanceToLocalBox(Bounds box, Vector3 point)
        {
            Vector3 p = transform.InverseTransformPoint(point), clamped = p;
            for (int i = 0; i < 3; i++)
            {
                float half = Math.Abs(Get(box.size, i)) / 2;
                Set(ref clamped, i, Mathf.Clamp(Get(p, i), Get(box.center, i) - half, Get(box.center, i) + half));
            }
            return Vector3.Distance(transform.TransformPoint(clamped), point);
        }

        internal static float Get(Vector3 v, int i)
        {
            return i == 0 ? v.x : i == 1 ? v.y : v.z;
        }

        internal static void Set(ref Vector3 v, int i, float value)
        {
            if (i == 0)
            {
                v.x = value;
            }
            else if (i == 1)
            {
                v.y = value;
            }
            else
            {
                v.z = value;
            }
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;

        private Vector3 WorldCenter()
        {
            return transform.TransformPoint(center);
        }

        private float WorldRadius()
        {
            Vector3 s = transform.lossyScale;
            return radius * MaxAbs(MaxAbs(s.x, s.y), s.z);
        }

        internal override bool RaycastShape(Vector3 origin, Vector3 direction, out float distance, out Vector3 normal)
        {
            Vector3 c = WorldCenter();
            bool hit = RaycastSphere(origin, direction, c, WorldRadius(), out distance);
            normal = hit ? (origin + direction * distance - c).normalized : Vector3.zero;
            return hit;
        }

        internal override float DistanceToShape(Vector3 point)
        {
            return Math.Max(Vector3.Distance(point, WorldCenter()) - WorldRadius(), 0f);
        }

        internal override Bounds WorldBounds()
        {
            float r = WorldRadius() * 2;
            return new Bounds(WorldCenter(), new Vector3(r, r, r));
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal override Bounds LocalBox()
        {
            return new Bounds(center, size);
        }

        internal override bool RaycastShape(Vector3 origin, Vector3 direction, out float distance, out Vector3 normal)
        {
            return RaycastLocalBox(LocalBox(), origin, direction, out distance, out normal);
        }

        internal override float DistanceToShape(Vector3 point)
        {
            return DistanceToLocalBox(LocalBox(), point);
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2f;
        // The axis of the capsule: 0 = X, 1 = Y, 2 = Z.
        public int direction = 1;

        private void Segment(out Vector3 p0, out Vector3 p1, out float r)
        {
            Vector3 s = transform.lossyScale, axis = Vector3.zero;
            Set(ref axis, direction, 1f);
            r = radius * MaxAbs(Get(s, (direction + 1) % 3), Get(s, (direction + 2) % 3));
            float half = Math.Max(height * Math.Abs(Get(s, direction)) / 2 - r, 0f);
            Vector3 c = transform.TransformPoint(center);
            axis = transform.rotation * axis;
            p0 = c - axis * half;
            p1 = c + axis * half;
        }

        private static Vector3 Closest(Vector3 p0, Vector3 p1, Vector3 point)
        {
            Vector3 ab = p1 - p0;
            float len = Vector3.Dot(ab, ab);
            return len == 0f ? p0 : p0 + ab * Mathf.Clamp01(Vector3.Dot(point - p0, ab) / len);
        }

        // The first entry into the union of the side of the cylinder and the two end spheres.
        internal override bool RaycastShape(Vector3 origin, Vector3 direction, out float distance, out Vector3 normal)
        {
            Segment(out Vector3 p0, out Vector3 p1, out float r);
            normal = Vector3.zero;
            distance = float.PositiveInfinity;
            if (Vector3.Distance(origin, Closest(p0, p1, origin)) <= r)
            {
                return false;
            }
            Vector3 ab = p1 - p0, ao = origin - p0;
            float abab = Vector3.Dot(ab, ab), abd = Vector3.Dot(ab, direction), abao = Vector3.Dot(ab, ao);
            float a = abab - abd * abd, b = abab * Vector3.Dot(direction, ao) - abao * abd;
            float c = abab * Vector3.Dot(ao, ao) - abao * abao - r * r * abab, h = b * b - a * c;
            if (a > 1e-9f && h >= 0f)
            {
                float t = (-b - (float)Math.Sqrt(h)) / a, y = abao + t * abd;
                if (t >= 0f && y > 0f && y < abab)
                {
                    distance = t;
                }
            }
            if (RaycastSphere(origin, direction, p0, r, out float t0))
            {
                distance = Math.Min(distance, t0);
            }
            if (RaycastSphere(origin, direction, p1, r, out float t1))
            {
                distance = Math.Min(distance, t1);
            }
            if (float.IsPositiveInfinity(distance))
            {
                return false;
            }
            Vector3 point = origin + direction * distance;
            normal = (point - Closest(p0, p1, point)).normalized;
            return true;
        }

        internal override float DistanceToShape(Vector3 point)
        {
            Segment(out Vector3 p0, out Vector3 p1, out float r);
            return Math.Max(Vector3.Distance(point, Closest(p0, p1, point)) - r, 0f);
        }

        internal override Bounds WorldBounds()
        {
            Segment(out Vector3 p0, out Vector3 p1, out float r);
            Vector3 e = new Vector3(Math.Abs(p1.x - p0.x), Math.Abs(p1.y - p0.y), Math.Abs(p1.z - p0.z));
            return new Bounds((p0 + p1) / 2, e + Vector3.one * (2 * r));
        }
    }

    // Tested as the box of its mesh's bounds.
    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;
        /// <summary>
        /// Never read: convex or not, the mesh is tested as its bounds box, unlike Unity, which
        /// tests the triangles or their convex hull.
        /// </summary>
        public bool convex;

        internal override Bounds LocalBox()
        {
            return sharedMesh == null ? base.LocalBox() : sharedMesh.bounds;
        }

        internal override bool RaycastShape(Vector3 origin, Vector3 direction, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            return sharedMesh != null && RaycastLocalBox(LocalBox(), origin, direction, out distance, out normal);
        }

        internal override float DistanceToShape(Vector3 point)
        {
            return sharedMesh == null ? float.PositiveInfinity : DistanceToLocalBox(LocalBox(), point);
        }
    }
}
