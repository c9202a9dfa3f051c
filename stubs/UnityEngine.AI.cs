// Stand-in for the Unity engine's navigation (UnityEngine.AI): a flat walkable plane and agents
// that move over it toward their destination.
using System;

namespace UnityEngine.AI
{
    public enum ObstacleAvoidanceType { NoObstacleAvoidance, LowQualityObstacleAvoidance }

    public struct NavMeshHit
    {
        public Vector3 position;
        public float distance;
        public bool hit;
    }

    public static class NavMesh
    {
        /// <summary>The walkable plane: its height and its half size around the origin.</summary>
        public static float planeY, halfSize = 100f;

        internal static bool OnMesh(Vector3 p)
        {
            return Math.Abs(p.x) <= halfSize && Math.Abs(p.z) <= halfSize && Math.Abs(p.y - planeY) < 0.6f;
        }
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            // areaMask is ignored and every point of the plane counts as walkable; Unity only
            // accepts nav mesh areas that the mask includes.
            var p = new Vector3(Mathf.Clamp(sourcePosition.x, -halfSize, halfSize), planeY, Mathf.Clamp(sourcePosition.z, -halfSize, halfSize));
            float d = Vector3.Distance(p, sourcePosition);
            hit = new NavMeshHit { position = p, distance = d, hit = d <= maxDistance };
            if (!hit.hit) hit.position = Vector3.zero;
            return hit.hit;
        }
    }

    public class NavMeshAgent : Behaviour
    {
        public float radius = 0.5f, height = 2f, baseOffset, speed = 3.5f, acceleration = 8f, angularSpeed = 120f, stoppingDistance;
        public ObstacleAvoidanceType obstacleAvoidanceType;
        public bool autoTraverseOffMeshLink = true, updateRotation = true;
        public bool hasPath { get; private set; }
        public Vector3 destination { get; private set; }
        public Vector3 velocity { get; private set; }

        public bool isOnNavMesh { get { return enabled && NavMesh.OnMesh(transform.position); } }
        /// <summary>
        /// This is the straight horizontal distance to the destination; Unity gives the distance
        /// left along the agent's computed path.
        /// </summary>
        public float remainingDistance { get { var d = destination - transform.position; d.y = 0; return hasPath ? d.magnitude : 0f; } }

        public bool SetDestination(Vector3 target)
        {
            if (!isOnNavMesh) { Console.WriteLine("[Error  :     Unity] \"SetDestination\" can only be called on an active agent that has been placed on a NavMesh."); return false; }
            if (!NavMesh.SamplePosition(target, out var hit, 50f, -1)) return false;
            destination = hit.position; hasPath = true;
            return true;
        }
        public void ResetPath() { hasPath = false; }
        public void Move(Vector3 offset) { transform.position = Snap(transform.position + offset); }
        public bool Warp(Vector3 p)
        {
            if (!NavMesh.SamplePosition(p, out var hit, 5f, -1)) return false;
            transform.position = hit.position; velocity = Vector3.zero; hasPath = false;
            return true;
        }
        static Vector3 Snap(Vector3 p)
        {
            float h = NavMesh.halfSize;
            return new Vector3(Mathf.Clamp(p.x, -h, h), NavMesh.planeY, Mathf.Clamp(p.z, -h, h));
        }

        internal override void EngineTick(float dt)
        {
            // The agent steers straight at the destination with no path search and no avoidance,
            // whatever obstacleAvoidanceType holds; Unity's agent follows a path computed around
            // the nav mesh.
            if (!isOnNavMesh) return;
            Vector3 want = Vector3.zero;
            if (hasPath)
            {
                var to = destination - transform.position; to.y = 0;
                float dist = to.magnitude;
                if (dist <= Math.Max(stoppingDistance, 0.05f)) { if (velocity.magnitude < 0.1f) hasPath = false; }
                // slows down over the last stretch so it stops at the destination
                else want = to / dist * Math.Min(speed, (float)Math.Sqrt(2f * acceleration * dist));
            }
            var dv = want - velocity; float max = acceleration * dt;
            velocity = dv.magnitude <= max ? want : velocity + dv.normalized * max;
            if (velocity.sqrMagnitude > 1e-6f)
            {
                transform.position = Snap(transform.position + velocity * dt);
                if (updateRotation)
                    transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(velocity), angularSpeed * dt);
            }
        }
    }
}
