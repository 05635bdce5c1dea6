// Stand-in for the game engine's physics (not a physics engine): every collider is the axis-aligned
// box of its object's world scale around its world position; bodies fall, take forces and move.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Every live collider is treated as the box of its combined scale around its world position,
    /// ignoring rotation and collider size, for overlaps and rays alike. Simulate moves
    /// non-kinematic bodies with no collision response, so bodies pass through each other. It
    /// reports only OnTriggerEnter, unlike Unity, which also sends trigger stay and exit messages
    /// and collision messages.
    /// </summary>
    public enum ForceMode { Force, Impulse }

    [Flags]
    public enum RigidbodyConstraints { None = 0, FreezePositionY = 4, FreezeRotation = 112 }

    public class Collider : Component
    {
        public bool isTrigger;
        internal bool Live => !destroyed && gameObject.activeInHierarchy;
        internal Vector3 Min => transform.position - Half;
        internal Vector3 Max => transform.position + Half;
        Vector3 Half
        {
            get
            {
                Vector3 s = Vector3.one;
                for (Transform t = transform; t != null; t = t.parent) s = Vector3.Scale(s, t.localScale);
                return new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z)) * 0.5f;
            }
        }
        internal bool Overlaps(Collider o) =>
            Min.x <= o.Max.x && Max.x >= o.Min.x && Min.y <= o.Max.y && Max.y >= o.Min.y && Min.z <= o.Max.z && Max.z >= o.Min.z;
    }
    public class BoxCollider : Collider { }
    public class CapsuleCollider : Collider { }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public float mass = 1f;
        public float drag;
        public float angularDrag = 0.05f;
        public bool isKinematic;
        public bool useGravity = true;
        public RigidbodyConstraints constraints;
        internal Quaternion? nextRotation;
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            velocity += mode == ForceMode.Impulse ? force / mass : force / mass * Time.deltaTime;
        }
        public void MoveRotation(Quaternion rot) => nextRotation = rot;
    }

    public struct RaycastHit
    {
        public Collider collider;
        public Vector3 point;
        public float distance;
    }

    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);
        static readonly HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        static List<Collider> Colliders() => Engine.All().SelectMany(g => g.components.OfType<Collider>()).Where(c => c.Live).ToList();

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance)
        {
            Vector3 d = direction.normalized;
            var hits = new List<RaycastHit>();
            foreach (var c in Colliders())
            {
                // Slab test against the box.
                float tMin = 0, tMax = maxDistance;
                bool miss = false;
                for (int axis = 0; axis < 3 && !miss; axis++)
                {
                    float o = axis == 0 ? origin.x : axis == 1 ? origin.y : origin.z;
                    float v = axis == 0 ? d.x : axis == 1 ? d.y : d.z;
                    float lo = axis == 0 ? c.Min.x : axis == 1 ? c.Min.y : c.Min.z;
                    float hi = axis == 0 ? c.Max.x : axis == 1 ? c.Max.y : c.Max.z;
                    if (Math.Abs(v) < 1e-8f) { miss = o < lo || o > hi; continue; }
                    float t1 = (lo - o) / v, t2 = (hi - o) / v;
                    tMin = Math.Max(tMin, Math.Min(t1, t2));
                    tMax = Math.Min(tMax, Math.Max(t1, t2));
                    miss = tMin > tMax;
                }
                // A ray that starts inside a box hits it here at distance 0, with the origin as
                // its point. Unity's RaycastAll does not report colliders that contain the ray's
                // origin.
                if (!miss) hits.Add(new RaycastHit { collider = c, point = origin + d * tMin, distance = tMin });
            }
            return hits.ToArray();
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius) =>
            Colliders().Where(c =>
            {
                Vector3 closest = new Vector3(Math.Clamp(position.x, c.Min.x, c.Max.x), Math.Clamp(position.y, c.Min.y, c.Max.y), Math.Clamp(position.z, c.Min.z, c.Max.z));
                return (closest - position).sqrMagnitude <= radius * radius;
            }).ToArray();

        /// <summary>One fixed step: bodies move, then trigger contacts that begin are reported.</summary>
        internal static void Simulate(float dt)
        {
            foreach (var rb in Engine.All().Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<Rigidbody>()).ToList())
            {
                if (rb.nextRotation.HasValue) { rb.transform.rotation = rb.nextRotation.Value; rb.nextRotation = null; }
                if (rb.isKinematic) continue;
                if (rb.useGravity) rb.velocity += gravity * dt;
                if (rb.drag > 0) rb.velocity *= Math.Max(0, 1 - rb.drag * dt);
                if ((rb.constraints & RigidbodyConstraints.FreezePositionY) != 0) rb.velocity = new Vector3(rb.velocity.x, 0, rb.velocity.z);
                rb.transform.position += rb.velocity * dt;
            }
            var colliders = Colliders();
            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < colliders.Count; i++)
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider a = colliders[i], b = colliders[j];
                    if (!(a.isTrigger || b.isTrigger) || a.gameObject == b.gameObject) continue;
                    if (a.GetComponent<Rigidbody>() == null && b.GetComponent<Rigidbody>() == null) continue;
                    if (!a.Overlaps(b)) continue;
                    now.Add((a, b));
                    if (touching.Contains((a, b))) continue;
                    Send(a.gameObject, b);
                    Send(b.gameObject, a);
                }
            touching.Clear();
            touching.UnionWith(now);
        }

        static void Send(GameObject go, Collider other)
        {
            foreach (var b in go.components.OfType<MonoBehaviour>().Where(b => b.isActiveAndEnabled).ToList())
            {
                var m = b.GetType().GetMethod("OnTriggerEnter", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
                if (m == null) continue;
                try { m.Invoke(b, new object[] { other }); }
                catch (System.Reflection.TargetInvocationException e) { Debug.LogException(e.InnerException); }
            }
        }
    }
}
