// Stand-in for Unity's physics (UnityEngine): box colliders, rigidbodies, sphere and ray queries, trigger and collision messages, torque.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode { Acceleration }

    public class Collider : Component
    {
        bool enabledValue = true;
        public bool enabled { get { return enabledValue; } set { enabledValue = value; Engine.version++; } }
        public bool isTrigger;

        /// <summary>The Rigidbody on this object or the nearest parent that has one.</summary>
        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    Rigidbody r = t.GetComponent<Rigidbody>();
                    if (r != null) return r;
                }
                return null;
            }
        }

        internal bool Live { get { return enabledValue && !destroyed && gameObject.activeInHierarchy; } }
    }

    public class BoxCollider : Collider
    {
        Vector3 sizeValue = Vector3.one;
        public Vector3 size { get { return sizeValue; } set { sizeValue = value; Engine.version++; } }
    }

    public class Rigidbody : Component
    {
        public bool isKinematic;
        public Vector3 angularVelocity;
        public float maxAngularVelocity = 7f;

        /// <summary>Torque about the body's own axes, as an acceleration that ignores the mass.</summary>
        public void AddRelativeTorque(Vector3 torque, ForceMode mode)
        {
            // The mode argument is ignored, so every torque acts as a mass-free acceleration, and
            // it changes angularVelocity at once, scaled by the frame time; Unity applies it at
            // the next physics step and weighs in the mass for ForceMode.Force and
            // ForceMode.Impulse.
            angularVelocity += transform.rotation * torque * Engine.FrameTime;
            if (angularVelocity.magnitude > maxAngularVelocity) angularVelocity = angularVelocity.normalized * maxAngularVelocity;
        }

        internal void Integrate()
        {
            // Only rotation is integrated, by the scaled frame time: there is no linear velocity,
            // gravity or angular drag here, so a spin keeps its speed until changed, whereas Unity
            // steps bodies on its fixed timestep and slows them by angularDrag.
            if (isKinematic || angularVelocity.sqrMagnitude == 0f) return;
            float dt = Time.deltaTime;
            float degrees = angularVelocity.magnitude * dt * 180f / (float)Math.PI;
            transform.rotation = Quaternion.AngleAxis(degrees, angularVelocity) * transform.rotation;
        }
    }

    public class Collision
    {
        /// <summary>The other body's transform: its Rigidbody's where it has one.</summary>
        public Transform transform;
        public GameObject gameObject { get { return transform.gameObject; } }
    }

    public struct RaycastHit
    {
        public Collider collider;
        public float distance;
        /// <summary>The attached Rigidbody's transform where there is one, else the collider's.</summary>
        public Transform transform
        {
            get
            {
                Rigidbody r = collider == null ? null : collider.attachedRigidbody;
                return r != null ? r.transform : collider?.transform;
            }
        }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~4;
        static readonly HashSet<Tuple<Collider, Collider>> touching = new HashSet<Tuple<Collider, Collider>>();

        internal static void Reset() { touching.Clear(); cache = null; stepVersion = -1; }

        static List<Box> cache;
        static int cacheVersion = -1, stepVersion = -1;

        /// <summary>The live colliders' world boxes, worked out again only after something moved or changed.</summary>
        static List<Box> Live()
        {
            if (cache != null && cacheVersion == Engine.version) return cache;
            cache = new List<Box>();
            foreach (GameObject go in Engine.objects)
                if (go.transform.parent == null && go.activeSelf && !go.destroyed) Walk(go.transform, null, Vector3.zero, Quaternion.identity, Vector3.one);
            cacheVersion = Engine.version;
            return cache;
        }

        /// <summary>Down the active hierarchy, carrying each object's world pose and nearest rigidbody.</summary>
        static void Walk(Transform t, Rigidbody body, Vector3 parentPos, Quaternion parentRot, Vector3 parentScale)
        {
            Vector3 pos = parentPos + parentRot * Vector3.Scale(parentScale, t.localPosition);
            Quaternion rot = parentRot * t.localRotation;
            Vector3 scale = Vector3.Scale(parentScale, t.localScale);
            Rigidbody own = t.GetComponent<Rigidbody>();
            if (own != null) body = own;
            foreach (Component c in t.gameObject.components)
            {
                // Only BoxColliders become world boxes, so queries and contact messages see no
                // other collider shapes, unlike Unity.
                BoxCollider b = c as BoxCollider;
                if (b != null && b.enabled && !b.destroyed) cache.Add(new Box(b, body, pos, rot, scale));
            }
            foreach (Transform child in t.children)
                if (child.gameObject.activeSelf) Walk(child, body, pos, rot, scale);
        }

        /// <summary>Every live collider the sphere touches, triggers included.</summary>
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = ~0)
        {
            List<Collider> hits = new List<Collider>();
            foreach (Box b in Live())
            {
                if (position.x + radius < b.min.x || position.x - radius > b.max.x || position.y + radius < b.min.y || position.y - radius > b.max.y
                    || position.z + radius < b.min.z || position.z - radius > b.max.z) continue;
                if (((1 << b.col.gameObject.layer) & layerMask) == 0) continue;
                Vector3 d = position - b.c, closest = b.c;
                for (int i = 0; i < 3; i++) closest += b.axes[i] * Mathf.Clamp(Vector3.Dot(d, b.axes[i]), -b.half[i], b.half[i]);
                if ((position - closest).sqrMagnitude <= radius * radius) hits.Add(b.col);
            }
            return hits.ToArray();
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance)
        {
            return Raycast(origin, direction, out hitInfo, maxDistance, DefaultRaycastLayers);
        }

        /// <summary>The nearest collider the ray enters within maxDistance; those holding the origin are skipped.</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit();
            Vector3 dir = direction.normalized;
            float best = float.MaxValue;
            foreach (Box box in Live())
            {
                if (((1 << box.col.gameObject.layer) & layerMask) == 0) continue;
                Vector3 c = box.c; Vector3[] axes = box.axes; float[] half = box.half;
                float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
                bool miss = false;
                for (int i = 0; i < 3 && !miss; i++)
                {
                    float o = Vector3.Dot(origin - c, axes[i]), v = Vector3.Dot(dir, axes[i]);
                    if (Math.Abs(v) < 1e-7f)
                    {
                        if (Math.Abs(o) > half[i]) miss = true;
                        continue;
                    }
                    float t1 = (-half[i] - o) / v, t2 = (half[i] - o) / v;
                    if (t1 > t2) { float tt = t1; t1 = t2; t2 = tt; }
                    tmin = Math.Max(tmin, t1);
                    tmax = Math.Min(tmax, t2);
                    if (tmin > tmax) miss = true;
                }
                // Entering at tmin >= 0; a box around the origin (tmin < 0) is not hit from inside.
                if (miss || tmin < 0f || tmin > maxDistance || tmin >= best) continue;
                best = tmin;
                hitInfo.collider = box.col;
                hitInfo.distance = tmin;
            }
            return hitInfo.collider != null;
        }

        /// <summary>A collider's world box, worked out once a step.</summary>
        class Box
        {
            public BoxCollider col; public Rigidbody body; public Vector3 c; public Vector3[] axes; public float[] half; public Vector3 min, max;
            public Box(BoxCollider b, Rigidbody rb, Vector3 pos, Quaternion rot, Vector3 scale)
            {
                col = b;
                body = rb;
                c = pos;
                axes = new[] { rot * Vector3.right, rot * Vector3.up, rot * Vector3.forward };
                half = new[] { Math.Abs(scale.x * b.size.x) / 2f, Math.Abs(scale.y * b.size.y) / 2f, Math.Abs(scale.z * b.size.z) / 2f };
                Vector3 e = Vector3.zero;
                for (int i = 0; i < 3; i++)
                    e += new Vector3(Math.Abs(axes[i].x), Math.Abs(axes[i].y), Math.Abs(axes[i].z)) * half[i];
                min = c - e; max = c + e;
            }
        }

        /// <summary>True when the boxes overlap by more than a hair on every separating axis.</summary>
        static bool Overlap(Box a, Box b)
        {
            const float hair = 1e-3f;
            if (a.min.x > b.max.x - hair || b.min.x > a.max.x - hair || a.min.y > b.max.y - hair || b.min.y > a.max.y - hair
                || a.min.z > b.max.z - hair || b.min.z > a.max.z - hair) return false;
            List<Vector3> tests = new List<Vector3>(a.axes);
            tests.AddRange(b.axes);
            foreach (Vector3 x in a.axes) foreach (Vector3 y in b.axes)
                {
                    Vector3 n = Vector3.Cross(x, y);
                    if (n.sqrMagnitude > 1e-6f) tests.Add(n.normalized);
                }
            Vector3 d = b.c - a.c;
            foreach (Vector3 n in tests)
            {
                float ra = 0, rb = 0;
                for (int i = 0; i < 3; i++) { ra += a.half[i] * Math.Abs(Vector3.Dot(a.axes[i], n)); rb += b.half[i] * Math.Abs(Vector3.Dot(b.axes[i], n)); }
                if (Math.Abs(Vector3.Dot(d, n)) >= ra + rb - hair) return false;
            }
            return true;
        }

        /// <summary>
        /// Turns the rigidbodies, then sends enter and exit messages for every pair of colliders,
        /// one with a rigidbody, whose overlap started or ended.
        /// </summary>
        internal static void Step()
        {
            foreach (GameObject go in Engine.objects.ToArray())
            {
                Rigidbody r = go.activeInHierarchy ? go.GetComponent<Rigidbody>() : null;
                if (r != null) r.Integrate();
            }
            // Nothing with a collider moved or changed since the last step: the contacts stand.
            if (stepVersion == Engine.version) return;
            stepVersion = Engine.version;
            List<Box> boxes = new List<Box>(Live());
            // Sweep along x: only boxes whose x ranges meet are compared.
            boxes.Sort((a, b) => a.min.x.CompareTo(b.min.x));
            HashSet<Tuple<Collider, Collider>> now = new HashSet<Tuple<Collider, Collider>>();
            for (int i = 0; i < boxes.Count; i++)
                for (int j = i + 1; j < boxes.Count && boxes[j].min.x < boxes[i].max.x; j++)
                {
                    Box a = boxes[i], b = boxes[j];
                    // Pairs on the same body are skipped, and that also drops two colliders that
                    // both have no rigidbody; any other overlapping pair gets messages, kinematic
                    // bodies included, whereas Unity sends collision messages only where a
                    // non-kinematic rigidbody takes part.
                    if (a.body == b.body) continue;
                    if (Overlap(a, b)) now.Add(a.col.id < b.col.id ? Tuple.Create<Collider, Collider>(a.col, b.col) : Tuple.Create<Collider, Collider>(b.col, a.col));
                }
            // Only Enter and Exit are sent, never the Stay messages Unity sends each step while
            // contact lasts, and overlapping bodies are not pushed apart.
            foreach (var pair in now) if (!touching.Contains(pair)) Message(pair, "Enter");
            foreach (var pair in touching) if (!now.Contains(pair)) Message(pair, "Exit");
            touching.Clear();
            touching.UnionWith(now);
        }

        static void Message(Tuple<Collider, Collider> pair, string phase)
        {
            if (pair.Item1.isTrigger || pair.Item2.isTrigger)
            {
                Deliver(pair.Item1, "OnTrigger" + phase, pair.Item2);
                Deliver(pair.Item2, "OnTrigger" + phase, pair.Item1);
            }
            else
            {
                Deliver(pair.Item1, "OnCollision" + phase, Contact(pair.Item2));
                Deliver(pair.Item2, "OnCollision" + phase, Contact(pair.Item1));
            }
        }

        static Collision Contact(Collider other)
        {
            Rigidbody r = other.attachedRigidbody;
            return new Collision { transform = r != null ? r.transform : other.transform };
        }

        /// <summary>To the scripts on the collider's object and, if apart, on its rigidbody's; disabled ones too, as in Unity.</summary>
        static void Deliver(Collider to, string message, object arg)
        {
            if (to.destroyed) return;
            List<GameObject> targets = new List<GameObject> { to.gameObject };
            Rigidbody r = to.attachedRigidbody;
            if (r != null && r.gameObject != to.gameObject) targets.Add(r.gameObject);
            foreach (GameObject go in targets)
                foreach (Component c in go.components.ToArray())
                    if (c is MonoBehaviour && ((MonoBehaviour)c).awoken) Engine.Send(c, message, arg);
        }
    }
}
