// Stand-in for Unity's physics: colliders as world boxes, raycasts, simple rigidbody motion, trigger and collision messages.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    [Flags]
    public enum RigidbodyConstraints {
        None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64
    }

    public struct LayerMask {
        static readonly Dictionary<string, int> layers = new Dictionary<string, int> {
            { "Default", 0 }, { "TransparentFX", 1 }, { "Ignore Raycast", 2 }, { "Water", 4 }, { "UI", 5 }
        };
        static int nextLayer = 8;
        public int value;

        public static implicit operator int(LayerMask mask) { return mask.value; }
        public static implicit operator LayerMask(int value) { return new LayerMask { value = value }; }
        // The layer names are the game's: each new name gets the next free user layer.
        public static int NameToLayer(string layerName) {
            int layer;
            if (!layers.TryGetValue(layerName, out layer)) layers[layerName] = layer = nextLayer++;
            return layer;
        }
    }

    public abstract class Collider : Component {
        public bool isTrigger;

        protected Collider() { Physics.Register(this); }

        public bool enabled {
            get { return enabledFlag; }
            set {
                if (enabledFlag == value) return;
                enabledFlag = value;
                if (!value) Physics.Forget(this);
            }
        }
        internal abstract Bounds LocalBox { get; }
        internal bool Live { get { return enabledFlag && !destroyed && !owner.isAsset && owner.activeInHierarchy; } }

        // The world axis-aligned box around the local box turned and scaled by the transform.
        public Bounds bounds {
            get {
                Bounds local = LocalBox;
                Vector3 p = transform.position, s = transform.lossyScale, e = local.extents;
                Quaternion r = transform.rotation;
                Bounds b = new Bounds(p + r * Vector3.Scale(s, local.center), Vector3.zero);
                for (int i = 0; i < 8; i++) {
                    Vector3 corner = local.center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z);
                    b.Encapsulate(p + r * Vector3.Scale(s, corner));
                }
                return b;
            }
        }

        public Rigidbody attachedRigidbody {
            get {
                for (Transform t = transform; t != null; t = t.parent) {
                    Rigidbody rb = t.gameObject.GetComponent<Rigidbody>();
                    if (rb != null) return rb;
                }
                return null;
            }
        }
    }

    public class BoxCollider : Collider {
        public Vector3 center;
        public Vector3 size = Vector3.one;
        internal override Bounds LocalBox { get { return new Bounds(center, size); } }
    }

    public class Rigidbody : Component {
        public Vector3 velocity, angularVelocity;
        public float mass = 1f;
        public bool isKinematic;
        public bool useGravity = true;
        public RigidbodyConstraints constraints;

        public Rigidbody() { Physics.Register(this); }

        public Vector3 position { get { return transform.position; } set { transform.position = value; } }
        public void AddForceAtPosition(Vector3 force, Vector3 position) {
            if (!isKinematic) velocity += force / mass * Time.fixedDeltaTime;
        }
    }

    public class Collision {
        public readonly GameObject gameObject;
        public readonly Vector3 relativeVelocity;
        internal Collision(GameObject gameObject, Vector3 relativeVelocity) {
            this.gameObject = gameObject;
            this.relativeVelocity = relativeVelocity;
        }
    }

    public struct RaycastHit {
        public Collider collider;
        public Vector3 point, normal;
        public float distance;
    }

    public static class Physics {
        record struct Contact(Collider A, Collider B, bool Trigger);

        static readonly Vector3 gravity = new Vector3(0f, -9.81f, 0f);
        static readonly List<Collider> colliders = new List<Collider>();
        static readonly List<Rigidbody> bodies = new List<Rigidbody>();
        static readonly HashSet<(Collider, Collider)> ignored = new HashSet<(Collider, Collider)>();
        static readonly HashSet<int> ignoredLayers = new HashSet<int>();
        static HashSet<Contact> contacts = new HashSet<Contact>();

        // Hooked once; Engine.Reset drops the pairs of the run before (its colliders are all destroyed by then).
        static Physics() { Engine.FixedStepped += Step; }
        internal static void Reset() {
            contacts.Clear();
            ignored.Clear();
        }

        internal static void Register(Collider c) { colliders.Add(c); }
        internal static void Register(Rigidbody rb) { bodies.Add(rb); }

        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true) {
            if (ignore) {
                ignored.Add((collider1, collider2));
                ignored.Add((collider2, collider1));
            } else {
                ignored.Remove((collider1, collider2));
                ignored.Remove((collider2, collider1));
            }
        }

        // The project's layer collision matrix, filled by the host.
        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true) {
            if (ignore) {
                ignoredLayers.Add(layer1 * 32 + layer2);
                ignoredLayers.Add(layer2 * 32 + layer1);
            } else {
                ignoredLayers.Remove(layer1 * 32 + layer2);
                ignoredLayers.Remove(layer2 * 32 + layer1);
            }
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask,
                                   QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) {
            // The nearest hit; of equal distances the first, as RaycastAll's stable sort puts it.
            bool any = false;
            hitInfo = default(RaycastHit);
            foreach (Collider c in colliders) {
                RaycastHit hit;
                if (!Hit(c, ray, maxDistance, layerMask, queryTriggerInteraction, out hit)) continue;
                if (!any || hit.distance.CompareTo(hitInfo.distance) < 0) hitInfo = hit;
                any = true;
            }
            return any;
        }
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask,
                                   QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) {
            Ray ray = new Ray(origin, direction);
            foreach (Collider c in colliders) {
                RaycastHit hit;
                if (Hit(c, ray, maxDistance, layerMask, queryTriggerInteraction, out hit)) return true;
            }
            return false;
        }
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask,
                                              QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) {
            return RaycastAll(new Ray(origin, direction), maxDistance, layerMask, queryTriggerInteraction);
        }
        // Nearest first; a collider the ray starts inside is not hit; UseGlobal hits triggers.
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask,
                                              QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) {
            var hits = new List<RaycastHit>();
            foreach (Collider c in colliders) {
                RaycastHit hit;
                if (Hit(c, ray, maxDistance, layerMask, queryTriggerInteraction, out hit)) hits.Add(hit);
            }
            return hits.OrderBy(h => h.distance).ToArray();
        }

        static bool Hit(Collider c, Ray ray, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction, out RaycastHit hit) {
            hit = default(RaycastHit);
            if (!c.Live || (layerMask & (1 << c.gameObject.layer)) == 0) return false;
            if (c.isTrigger && queryTriggerInteraction == QueryTriggerInteraction.Ignore) return false;
            Bounds b = c.bounds;
            float d;
            if (Inside(b, ray.origin) || !b.IntersectRay(ray, out d) || d > maxDistance) return false;
            Vector3 p = ray.GetPoint(d);
            hit = new RaycastHit { collider = c, point = p, distance = d, normal = Normal(b, p) };
            return true;
        }

        static bool Inside(Bounds b, Vector3 p) {
            Vector3 lo = b.min, hi = b.max;
            return p.x > lo.x && p.x < hi.x && p.y > lo.y && p.y < hi.y && p.z > lo.z && p.z < hi.z;
        }
        static bool Overlap(Bounds a, Bounds b) {
            Vector3 a0 = a.min, a1 = a.max, b0 = b.min, b1 = b.max;
            return a0.x < b1.x && a1.x > b0.x && a0.y < b1.y && a1.y > b0.y && a0.z < b1.z && a1.z > b0.z;
        }
        // The face of the box the point lies on.
        static Vector3 Normal(Bounds b, Vector3 p) {
            Vector3 d = p - b.center, e = b.extents, n = Vector3.zero;
            int axis = 0;
            float best = -1f;
            for (int i = 0; i < 3; i++) {
                float f = e[i] > 0f ? Mathf.Abs(d[i]) / e[i] : 0f;
                if (f > best) { best = f; axis = i; }
            }
            n[axis] = Mathf.Sign(d[axis]);
            return n;
        }

        // After each FixedUpdate: move the bodies, then send the messages of the pairs that start, stay and end touching.
        static void Step() {
            float dt = Time.fixedDeltaTime;
            bodies.RemoveAll(b => b.destroyed);
            foreach (Rigidbody rb in bodies.ToArray()) {
                if (rb.isKinematic || rb.owner.isAsset || !rb.owner.activeInHierarchy) continue;
                Vector3 v = rb.velocity;
                if (rb.useGravity) v += gravity * dt;
                if ((rb.constraints & RigidbodyConstraints.FreezePositionX) != 0) v.x = 0f;
                if ((rb.constraints & RigidbodyConstraints.FreezePositionY) != 0) v.y = 0f;
                if ((rb.constraints & RigidbodyConstraints.FreezePositionZ) != 0) v.z = 0f;
                rb.velocity = v;
                rb.transform.position += v * dt;
            }

            colliders.RemoveAll(c => c.destroyed);
            Collider[] live = colliders.Where(c => c.Live).ToArray();
            Bounds[] boxes = live.Select(c => c.bounds).ToArray();
            Rigidbody[] owners = live.Select(c => c.attachedRigidbody).ToArray();
            var now = new HashSet<Contact>();
            for (int i = 0; i < live.Length; i++) {
                if (owners[i] == null) continue;
                for (int j = 0; j < live.Length; j++) {
                    if (owners[j] == owners[i] || owners[j] != null && j < i) continue;
                    Collider a = live[i], b = live[j];
                    bool trigger = a.isTrigger || b.isTrigger;
                    if (!trigger && owners[i].isKinematic && (owners[j] == null || owners[j].isKinematic)) continue;
                    if (!Overlap(boxes[i], boxes[j]) || ignored.Contains((a, b))) continue;
                    if (ignoredLayers.Contains(a.gameObject.layer * 32 + b.gameObject.layer)) continue;
                    now.Add(new Contact(a, b, trigger));
                }
            }

            HashSet<Contact> old = contacts;
            contacts = now;
            foreach (Contact c in old.Where(c => !now.Contains(c)).ToArray()) {
                if (c.Trigger) Notify(c, "OnTriggerExit");
            }
            foreach (Contact c in now.ToArray()) {
                if (!contacts.Contains(c)) continue;
                if (old.Contains(c)) {
                    if (c.Trigger) Notify(c, "OnTriggerStay");
                } else if (c.Trigger) {
                    Notify(c, "OnTriggerEnter");
                } else {
                    Rigidbody ra = c.A.attachedRigidbody, rb = c.B.attachedRigidbody;
                    Vector3 va = ra == null ? Vector3.zero : ra.velocity, vb = rb == null ? Vector3.zero : rb.velocity;
                    Send(c.A, "OnCollisionEnter", new Collision(rb == null ? c.B.gameObject : rb.gameObject, va - vb));
                    Send(c.B, "OnCollisionEnter", new Collision(ra == null ? c.A.gameObject : ra.gameObject, vb - va));
                }
            }
        }

        // A collider turned off ends its pairs at once, so turning it back on starts them again.
        internal static void Forget(Collider collider) {
            foreach (Contact c in contacts.Where(c => ReferenceEquals(c.A, collider) || ReferenceEquals(c.B, collider)).ToArray()) {
                contacts.Remove(c);
                if (c.Trigger) Notify(c, "OnTriggerExit");
            }
        }

        static void Notify(Contact c, string message) {
            Send(c.A, message, c.B);
            Send(c.B, message, c.A);
        }

        // Unity sends to the collider's GameObject and to its body's GameObject when that is another one.
        static void Send(Collider self, string message, object arg) {
            Engine.SendToBehaviours(self.gameObject, message, arg);
            Rigidbody rb = self.attachedRigidbody;
            if (rb != null && rb.gameObject != self.gameObject) Engine.SendToBehaviours(rb.gameObject, message, arg);
        }
    }
}
