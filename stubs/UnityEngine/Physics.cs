// Stand-in for Unity's physics: bodies move by their velocities (no gravity, no collision response),
// colliders are tested as world-space boxes for trigger and collision messages, and Raycast finds the
// nearest solid box. Written from the calls the project makes, not Unity's code.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8,
        FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64,
        FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126
    }

    public class Rigidbody : Component
    {
        public float mass { get; set; } = 1f;
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public RigidbodyConstraints constraints { get; set; }
        public Vector3 linearVelocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }
        public void MoveRotation(Quaternion value) => transform.rotation = value;

        static Vector3 Change(Vector3 force, ForceMode mode, float mass) => mode switch
        {
            ForceMode.Force => force * Time.fixedDeltaTime / mass,
            ForceMode.Acceleration => force * Time.fixedDeltaTime,
            ForceMode.Impulse => force / mass,
            _ => force
        };

        /// <summary>
        /// Forces change velocity even on a kinematic body, where Unity ignores them.
        /// </summary>
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) => linearVelocity += Change(force, mode, mass);
        /// <summary>
        /// Torque is divided by mass, not by an inertia tensor as in Unity.
        /// </summary>
        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force) => angularVelocity += Change(torque, mode, mass);
        public void AddTorque(float x, float y, float z, ForceMode mode = ForceMode.Force) => AddTorque(new Vector3(x, y, z), mode);
    }

    public abstract class Collider : Component
    {
        public bool isTrigger { get; set; }
        public bool enabled { get; set; } = true;
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
        protected abstract Vector3 LocalSize { get; }
        protected abstract Vector3 LocalCenter { get; }

        // The world-space box that holds the collider's oriented box.
        internal (Vector3 min, Vector3 max) WorldBox()
        {
            // Every collider, capsules and rotated boxes too, is tested as this enclosing
            // axis-aligned box rather than its true shape as in Unity.
            Vector3 half = LocalSize * 0.5f, min = Vector3.one * float.MaxValue, max = Vector3.one * float.MinValue;
            for (int i = 0; i < 8; i++)
            {
                var corner = new Vector3((i & 1) == 0 ? -half.x : half.x, (i & 2) == 0 ? -half.y : half.y, (i & 4) == 0 ? -half.z : half.z);
                Vector3 p = transform.TransformPoint(LocalCenter + corner);
                min = Vector3.Min(min, p);
                max = Vector3.Max(max, p);
            }
            return (min, max);
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public Vector3 size { get; set; } = Vector3.one;
        protected override Vector3 LocalSize => size;
        protected override Vector3 LocalCenter => center;
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int direction { get; set; } = 1;
        protected override Vector3 LocalCenter => center;

        protected override Vector3 LocalSize
        {
            get
            {
                var s = Vector3.one * radius * 2;
                s[direction] = Mathf.Max(height, radius * 2);
                return s;
            }
        }
    }

    public struct ContactPoint
    {
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
    }

    public class Collision
    {
        public GameObject gameObject { get; internal set; }
        public Collider collider { get; internal set; }
        public Vector3 relativeVelocity { get; internal set; }
        public Vector3 impulse { get; internal set; }
        public ContactPoint[] contacts { get; internal set; }
        public int contactCount => contacts.Length;
    }

    public struct RaycastHit
    {
        public float distance { get; internal set; }
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
        public Collider collider { get; internal set; }
    }

    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);
        static readonly Dictionary<(Collider, Collider), bool> touching = new Dictionary<(Collider, Collider), bool>();

        internal static void Clear()
        {
            touching.Clear();
            solidsFrame = -1;
        }

        static List<Collider> Colliders() => Host.objects.Where(o => o.activeInHierarchy)
            .SelectMany(o => o.GetComponents<Collider>()).Where(c => c.enabled).ToList();

        static bool Overlap((Vector3 min, Vector3 max) a, (Vector3 min, Vector3 max) b) =>
            a.min.x < b.max.x && b.min.x < a.max.x && a.min.y < b.max.y && b.min.y < a.max.y && a.min.z < b.max.z && b.min.z < a.max.z;

        static Vector3 Velocity(Rigidbody body) => body == null ? Vector3.zero : body.linearVelocity;

        internal static void Step(float dt)
        {
            // Bodies only move by their stored velocities: gravity, useGravity and constraints
            // never act, and contacts never push bodies apart or change velocities, unlike Unity's
            // solver.
            foreach (var body in Host.objects.Where(o => o.activeInHierarchy).SelectMany(o => o.GetComponents<Rigidbody>()).Where(b => !b.isKinematic))
            {
                body.transform.position += body.linearVelocity * dt;
                Vector3 w = body.angularVelocity;
                if (w.sqrMagnitude > 0) body.transform.rotation = Quaternion.AngleAxis(w.magnitude * dt * Mathf.Rad2Deg, w.normalized) * body.transform.rotation;
            }

            var colliders = Colliders();
            var boxes = colliders.ToDictionary(c => c, c => c.WorldBox());
            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < colliders.Count; i++)
            for (int j = i + 1; j < colliders.Count; j++)
            {
                Collider a = colliders[i], b = colliders[j];
                Rigidbody ra = a.attachedRigidbody, rb = b.attachedRigidbody;
                if ((ra == null && rb == null) || (ra != null && ra == rb) || !Overlap(boxes[a], boxes[b])) continue;
                var pair = (a, b);
                now.Add(pair);
                bool trigger = a.isTrigger || b.isTrigger;
                bool isNew = !touching.ContainsKey(pair);
                touching[pair] = trigger;
                if (trigger)
                {
                    Notify(a, isNew ? "OnTriggerEnter" : "OnTriggerStay", b);
                    Notify(b, isNew ? "OnTriggerEnter" : "OnTriggerStay", a);
                }
                else if (isNew)
                {
                    // Only OnCollisionEnter is sent, once per new contact; Unity also sends
                    // OnCollisionStay and OnCollisionExit, and sends nothing when neither body is
                    // dynamic.
                    Vector3 ca = (boxes[a].min + boxes[a].max) * 0.5f, cb = (boxes[b].min + boxes[b].max) * 0.5f;
                    Vector3 point = (Vector3.Max(boxes[a].min, boxes[b].min) + Vector3.Min(boxes[a].max, boxes[b].max)) * 0.5f;
                    Vector3 normal = ca == cb ? Vector3.up : (ca - cb).normalized;
                    Vector3 relative = Velocity(ra) - Velocity(rb);
                    var faster = Velocity(ra).magnitude >= Velocity(rb).magnitude ? ra : rb;
                    Vector3 impulse = relative * (faster == null ? 1f : faster.mass);
                    Notify(a, "OnCollisionEnter", new Collision { gameObject = b.gameObject, collider = b, relativeVelocity = relative, impulse = impulse, contacts = new[] { new ContactPoint { point = point, normal = normal } } });
                    Notify(b, "OnCollisionEnter", new Collision { gameObject = a.gameObject, collider = a, relativeVelocity = -relative, impulse = -impulse, contacts = new[] { new ContactPoint { point = point, normal = -normal } } });
                }
            }
            foreach (var gone in touching.Keys.Where(p => !now.Contains(p)).ToList())
            {
                if (touching[gone] && !gone.Item1.destroyed && !gone.Item2.destroyed)
                {
                    Notify(gone.Item1, "OnTriggerExit", gone.Item2);
                    Notify(gone.Item2, "OnTriggerExit", gone.Item1);
                }
                touching.Remove(gone);
            }
        }

        // Sends a message to the collider's object, and to its body's object where that differs.
        static void Notify(Collider self, string message, object arg)
        {
            var targets = new List<GameObject> { self.gameObject };
            var body = self.attachedRigidbody;
            if (body != null && body.gameObject != self.gameObject) targets.Add(body.gameObject);
            // Only enabled, started behaviours get the message, whereas Unity also sends these
            // messages to disabled MonoBehaviours.
            foreach (var go in targets)
            foreach (var c in go.GetComponents<MonoBehaviour>().Where(m => m.enabled && m.started))
                Host.Send(c, message, arg);
        }

        // The solid boxes, taken once a frame: a scan casts many rays at the same world.
        static List<(Collider collider, Vector3 min, Vector3 max)> solids;
        static int solidsFrame = -1;

        /// <summary>
        /// The default mask of -1 includes the Ignore Raycast layer, and triggers are never hit,
        /// whereas Unity's defaults exclude that layer and do hit triggers.
        /// </summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = -1)
        {
            if (solidsFrame != Time.frameCount)
            {
                solids = Colliders().Where(c => !c.isTrigger).Select(c => { var (min, max) = c.WorldBox(); return (c, min, max); }).ToList();
                solidsFrame = Time.frameCount;
            }
            hitInfo = default;
            Vector3 d = direction.normalized;
            float best = maxDistance;
            bool found = false;
            foreach (var (c, min, max) in solids)
            {
                if (c.destroyed || ((1 << c.gameObject.layer) & layerMask) == 0) continue;
                if (origin.x >= min.x && origin.x <= max.x && origin.y >= min.y && origin.y <= max.y && origin.z >= min.z && origin.z <= max.z) continue;
                float near = 0f, far = best;
                int axis = -1;
                for (int k = 0; k < 3 && near <= far; k++)
                {
                    if (Mathf.Abs(d[k]) < 1e-9f)
                    {
                        if (origin[k] < min[k] || origin[k] > max[k]) near = float.PositiveInfinity;
                        continue;
                    }
                    float t1 = (min[k] - origin[k]) / d[k], t2 = (max[k] - origin[k]) / d[k];
                    if (Mathf.Min(t1, t2) > near) { near = Mathf.Min(t1, t2); axis = k; }
                    far = Mathf.Min(far, Mathf.Max(t1, t2));
                }
                if (near > far || near > best || axis < 0) continue;
                best = near;
                found = true;
                var normal = Vector3.zero;
                normal[axis] = -Mathf.Sign(d[axis]);
                hitInfo = new RaycastHit { distance = near, point = origin + d * near, normal = normal, collider = c };
            }
            return found;
        }
    }
}
