// Stand-in for Unity's physics queries: box, sphere and mesh (as the unit cube) colliders, Rigidbody, Raycast, SphereCast and CheckSphere from geometry.
using System;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public struct RaycastHit
    {
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
        public Collider collider { get; internal set; }

        public Transform transform
        {
            get
            {
                Rigidbody body = collider.attachedRigidbody;
                return body != null ? body.transform : collider.transform;
            }
        }
    }

    public sealed class Rigidbody : Component
    {
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public Vector3 linearVelocity { get; set; }
        public Vector3 angularVelocity { get; set; }
    }

    // Box-shaped by default (BoxCollider, and MeshCollider as the unit cube); SphereCollider overrides.
    public abstract class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        internal virtual Vector3 LocalCenter => Vector3.zero;
        internal virtual Vector3 LocalSize => Vector3.one;

        public virtual Bounds bounds
        {
            get
            {
                Vector3 h = LocalSize * 0.5f;
                Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue), max = -min;
                for (int i = 0; i < 8; i++)
                {
                    var corner = new Vector3((i & 1) == 0 ? -h.x : h.x, (i & 2) == 0 ? -h.y : h.y, (i & 4) == 0 ? -h.z : h.z);
                    Vector3 w = transform.TransformPoint(LocalCenter + corner);
                    min = Vector3.Min(min, w);
                    max = Vector3.Max(max, w);
                }
                return new Bounds((min + max) * 0.5f, max - min);
            }
        }

        public virtual Vector3 ClosestPoint(Vector3 position)
        {
            Vector3 p = transform.InverseTransformPoint(position);
            Vector3 lo = LocalCenter - LocalSize * 0.5f, hi = LocalCenter + LocalSize * 0.5f;
            var clamped = new Vector3(Mathf.Clamp(p.x, lo.x, hi.x), Mathf.Clamp(p.y, lo.y, hi.y), Mathf.Clamp(p.z, lo.z, hi.z));
            return clamped == p ? position : transform.TransformPoint(clamped);
        }

        // Cast gives the distance along the unit direction to where a sphere of the given radius
        // first touches the shape; false when it misses or already overlaps at the origin.
        internal virtual bool Cast(Vector3 origin, Vector3 direction, float radius, out float distance)
        {
            distance = 0f;
            Vector3 o = transform.InverseTransformPoint(origin);
            Vector3 d = transform.InverseTransformPoint(origin + direction) - o;
            Vector3 scale = transform.lossyScale;
            float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
            for (int axis = 0; axis < 3; axis++)
            {
                // Each axis is widened by the radius, so the sphere is swept against a
                // square-cornered box. Near edges and corners this reports hits that Unity's exact
                // sweep, which rounds those corners, would miss or find later.
                float grow = radius / Math.Max(Math.Abs(scale[axis]), 1e-6f);
                float lo = LocalCenter[axis] - LocalSize[axis] * 0.5f - grow;
                float hi = LocalCenter[axis] + LocalSize[axis] * 0.5f + grow;
                if (Math.Abs(d[axis]) < 1e-8f)
                {
                    if (o[axis] < lo || o[axis] > hi) return false;
                    continue;
                }
                float t1 = (lo - o[axis]) / d[axis], t2 = (hi - o[axis]) / d[axis];
                tMin = Math.Max(tMin, Math.Min(t1, t2));
                tMax = Math.Min(tMax, Math.Max(t1, t2));
            }
            if (tMin < 0f || tMax < tMin) return false;
            distance = tMin;
            return true;
        }
    }

    public sealed class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        internal override Vector3 LocalCenter => center;
        internal override Vector3 LocalSize => size;
    }

    public sealed class MeshCollider : Collider
    {
        // The built-in meshes fit the unit cube around the origin, the base class's box.
    }

    public sealed class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;

        private Vector3 WorldCenter => transform.TransformPoint(center);

        private float WorldRadius
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
            }
        }

        public override Bounds bounds => new Bounds(WorldCenter, Vector3.one * (WorldRadius * 2f));

        public override Vector3 ClosestPoint(Vector3 position)
        {
            Vector3 offset = position - WorldCenter;
            return offset.magnitude <= WorldRadius ? position : WorldCenter + offset.normalized * WorldRadius;
        }

        internal override bool Cast(Vector3 origin, Vector3 direction, float radius, out float distance)
        {
            distance = 0f;
            float r = WorldRadius + radius;
            Vector3 oc = origin - WorldCenter;
            float b = Vector3.Dot(oc, direction);
            float c = Vector3.Dot(oc, oc) - r * r;
            if (c < 0f) return false;
            float disc = b * b - c;
            if (disc < 0f) return false;
            float t = -b - (float)Math.Sqrt(disc);
            if (t < 0f) return false;
            distance = t;
            return true;
        }
    }

    public static class Physics
    {
        private static Collider[] Candidates(int layerMask, QueryTriggerInteraction triggers)
            => Object.FindObjectsByType<Collider>(FindObjectsSortMode.None)
                .Where(c => c.enabled && ((1 << c.gameObject.layer) & layerMask) != 0)
                .Where(c => triggers != QueryTriggerInteraction.Ignore || !c.isTrigger)
                .ToArray();

        private static bool Nearest(Vector3 origin, Vector3 direction, float radius, out RaycastHit hit, float maxDistance, int layerMask, QueryTriggerInteraction triggers)
        {
            hit = default;
            Vector3 dir = direction.normalized;
            float best = maxDistance;
            bool found = false;
            foreach (var c in Candidates(layerMask, triggers))
            {
                if (!c.Cast(origin, dir, radius, out float d) || d > best) continue;
                best = d;
                found = true;
                Vector3 centre = origin + dir * d;
                hit = new RaycastHit { collider = c, distance = d, point = radius > 0f ? c.ClosestPoint(centre) : centre };
            }
            return found;
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
            => Nearest(ray.origin, ray.direction, 0f, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
            => Nearest(origin, direction, 0f, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
            => Nearest(origin, direction, radius, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

        public static bool CheckSphere(Vector3 position, float radius, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
            => Candidates(layerMask, queryTriggerInteraction).Any(c => (c.ClosestPoint(position) - position).magnitude <= radius);
    }
}
