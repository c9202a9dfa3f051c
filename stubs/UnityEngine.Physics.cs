// Stand-in for the Unity engine's physics queries (UnityEngine.Physics) over the box colliders in
// the scene: no rigid bodies and no simulation, only the queries the plug-in makes.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public struct RaycastHit
    {
        public Collider collider;
        public Vector3 point, normal;
        public float distance;
    }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
        /// <summary>
        /// The base collider answers with its transform's position. Unity gives the nearest point
        /// on the collider's surface.
        /// </summary>
        public virtual Vector3 ClosestPoint(Vector3 p) { return transform.position; }
        internal virtual bool Ray(Vector3 o, Vector3 d, out float dist, out Vector3 normal) { dist = 0f; normal = Vector3.zero; return false; }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center, size = Vector3.one;

        Vector3 Half { get { return Vector3.Scale(size, transform.lossyScale) * 0.5f; } }
        Vector3 ToLocal(Vector3 w) { return Quaternion.Inverse(transform.rotation) * (w - transform.TransformPoint(center)); }
        Vector3 ToWorld(Vector3 l) { return transform.TransformPoint(center) + transform.rotation * l; }

        public override Vector3 ClosestPoint(Vector3 p)
        {
            var l = ToLocal(p); var h = Half;
            return ToWorld(new Vector3(Mathf.Clamp(l.x, -h.x, h.x), Mathf.Clamp(l.y, -h.y, h.y), Mathf.Clamp(l.z, -h.z, h.z)));
        }
        // slab test in the box's own space
        internal override bool Ray(Vector3 o, Vector3 d, out float dist, out Vector3 normal)
        {
            var lo = ToLocal(o); var ld = Quaternion.Inverse(transform.rotation) * d; var h = Half;
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity; int axis = -1; float sign = 0f;
            for (int i = 0; i < 3; i++)
            {
                float oi = i == 0 ? lo.x : i == 1 ? lo.y : lo.z, di = i == 0 ? ld.x : i == 1 ? ld.y : ld.z, hi = i == 0 ? h.x : i == 1 ? h.y : h.z;
                if (Math.Abs(di) < 1e-8f) { if (oi < -hi || oi > hi) { dist = 0; normal = Vector3.zero; return false; } continue; }
                float t1 = (-hi - oi) / di, t2 = (hi - oi) / di;
                float s = -Math.Sign(di);
                if (t1 > t2) { var x = t1; t1 = t2; t2 = x; }
                if (t1 > tmin) { tmin = t1; axis = i; sign = s; }
                tmax = Math.Min(tmax, t2);
            }
            dist = tmin; normal = Vector3.zero;
            if (tmin > tmax || tmin < 0f || axis < 0) return false;
            var ln = new Vector3(axis == 0 ? sign : 0, axis == 1 ? sign : 0, axis == 2 ? sign : 0);
            normal = transform.rotation * ln;
            return true;
        }
    }

    public static class Physics
    {
        static IEnumerable<Collider> Candidates(int mask, QueryTriggerInteraction q)
        {
            // UseGlobal is treated like Collide. Unity looks up Physics.queriesHitTriggers for
            // UseGlobal.
            return Object.FindObjectsOfType<Collider>().Where(c => c.enabled && (mask & (1 << c.gameObject.layer)) != 0
                && !(c.isTrigger && q == QueryTriggerInteraction.Ignore));
        }

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction q)
        {
            var d = direction.normalized; var hits = new List<RaycastHit>();
            foreach (var c in Candidates(layerMask, q))
                if (c.Ray(origin, d, out float t, out Vector3 n) && t <= maxDistance)
                    hits.Add(new RaycastHit { collider = c, distance = t, point = origin + d * t, normal = n });
            return hits.ToArray();
        }

        public static bool Linecast(Vector3 start, Vector3 end, int layerMask, QueryTriggerInteraction q)
        {
            return RaycastAll(start, end - start, (end - start).magnitude, layerMask, q).Length > 0;
        }

        public static Collider[] OverlapSphere(Vector3 p, float radius, int layerMask, QueryTriggerInteraction q)
        {
            return Candidates(layerMask, q).Where(c => (c.ClosestPoint(p) - p).sqrMagnitude <= radius * radius).ToArray();
        }

        // The sphere is moved along the path in small steps; a collider already touched at the
        // start is reported with distance 0 and point zero, as the engine does.
        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction q)
        {
            var d = direction.normalized; var hits = new List<RaycastHit>();
            float step = Math.Max(0.01f, Math.Min(0.05f, radius * 0.25f));
            foreach (var c in Candidates(layerMask, q))
            {
                if ((c.ClosestPoint(origin) - origin).sqrMagnitude <= radius * radius)
                { hits.Add(new RaycastHit { collider = c, distance = 0f, point = Vector3.zero, normal = -d }); continue; }
                for (float t = step; t <= maxDistance + step * 0.5f; t += step)
                {
                    var at = origin + d * Math.Min(t, maxDistance); var cp = c.ClosestPoint(at);
                    if ((cp - at).sqrMagnitude > radius * radius) continue;
                    hits.Add(new RaycastHit { collider = c, distance = Math.Min(t, maxDistance), point = cp, normal = (at - cp).normalized });
                    break;
                }
            }
            return hits.ToArray();
        }
    }
}
