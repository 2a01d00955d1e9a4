// Stand-in for Unity's physics queries and contact messages: colliders are their world-space
// bounding boxes; rays hit the nearest box; each frame overlapping colliders where one has a
// Rigidbody get OnTriggerEnter/Stay/Exit (one is a trigger) or OnCollisionEnter/Exit. Nothing
// is simulated: bodies move only when the code moves them.
using System.Collections.Generic;
using System.Linq;
using UnityStandIn;

namespace UnityEngine
{
    public static class Physics
    {
        static readonly HashSet<(int, int)> ignoredLayers = new HashSet<(int, int)>();
        static readonly Dictionary<(Collider, Collider), bool> contacts = new Dictionary<(Collider, Collider), bool>();

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance = float.PositiveInfinity, int layerMask = -1, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            return Raycast(new Ray(origin, direction), out hit, maxDistance, layerMask, q);
        }

        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance = float.PositiveInfinity, int layerMask = -1, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            RaycastHit[] hits = Hits(ray, maxDistance, layerMask, q);
            hit = hits.FirstOrDefault();
            return hits.Length > 0;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = -1)
        {
            return Hits(new Ray(origin, direction), maxDistance, layerMask, QueryTriggerInteraction.UseGlobal).Length > 0;
        }

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            if (ignore)
            {
                ignoredLayers.Add((layer1, layer2));
                ignoredLayers.Add((layer2, layer1));
            }
            else
            {
                ignoredLayers.Remove((layer1, layer2));
                ignoredLayers.Remove((layer2, layer1));
            }
        }

        static IEnumerable<Collider> Live()
        {
            return Engine.SceneObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<Collider>()).Where(c => c.enabled);
        }

        // Every collider the ray meets within maxDistance, nearest first; as in Unity, not those
        // the ray starts inside.
        static RaycastHit[] Hits(Ray ray, float maxDistance, int layerMask, QueryTriggerInteraction q)
        {
            var hits = new List<RaycastHit>();
            foreach (Collider c in Live())
            {
                if ((layerMask & (1 << c.gameObject.layer)) == 0 || (c.isTrigger && q == QueryTriggerInteraction.Ignore) || Inside(c.bounds, ray.origin))
                    continue;
                if (Enter(c.bounds, ray, out float distance, out Vector3 normal) && distance <= maxDistance)
                    hits.Add(new RaycastHit { point = ray.GetPoint(distance), normal = normal, distance = distance, collider = c });
            }
            return hits.OrderBy(h => h.distance).ToArray();
        }

        // The slab test: where the ray enters the box, and the face it enters through.
        static bool Enter(Bounds b, Ray ray, out float distance, out Vector3 normal)
        {
            float near = 0f, far = float.PositiveInfinity;
            normal = -ray.direction;
            Vector3 lo = b.min, hi = b.max;
            for (int axis = 0; axis < 3; axis++)
            {
                float o = ray.origin[axis], d = ray.direction[axis];
                if (Mathf.Abs(d) < 1e-8f)
                {
                    if (o < lo[axis] || o > hi[axis])
                    {
                        distance = 0f;
                        return false;
                    }
                    continue;
                }
                float t1 = (lo[axis] - o) / d, t2 = (hi[axis] - o) / d;
                if (t1 > t2)
                    (t1, t2) = (t2, t1);
                if (t1 > near)
                {
                    near = t1;
                    normal = Vector3.zero;
                    normal[axis] = d > 0 ? -1f : 1f;
                }
                far = Mathf.Min(far, t2);
                if (near > far)
                {
                    distance = 0f;
                    return false;
                }
            }
            distance = near;
            return true;
        }

        // Strictly inside: a ray from a collider's face still hits it.
        static bool Inside(Bounds b, Vector3 p)
        {
            Vector3 lo = b.min, hi = b.max;
            const float skin = 1e-4f;
            return p.x > lo.x + skin && p.x < hi.x - skin && p.y > lo.y + skin && p.y < hi.y - skin && p.z > lo.z + skin && p.z < hi.z - skin;
        }

        static bool Overlap(Bounds a, Bounds b)
        {
            Vector3 amin = a.min, amax = a.max, bmin = b.min, bmax = b.max;
            return amin.x <= bmax.x && amax.x >= bmin.x && amin.y <= bmax.y && amax.y >= bmin.y && amin.z <= bmax.z && amax.z >= bmin.z;
        }

        // One physics step: contact messages for the pairs that began, go on or ended.
        internal static void Step()
        {
            Collider[] all = Live().ToArray();
            Rigidbody[] bodies = all.Select(c => c.attachedRigidbody).ToArray();
            Bounds[] boxes = all.Select(c => c.bounds).ToArray();
            var now = new Dictionary<(Collider, Collider), bool>();
            for (int i = 0; i < all.Length; i++)
                for (int j = i + 1; j < all.Length; j++)
                {
                    Collider a = all[i], b = all[j];
                    if ((bodies[i] == null && bodies[j] == null) || (bodies[i] != null && bodies[i] == bodies[j]) || ignoredLayers.Contains((a.gameObject.layer, b.gameObject.layer)))
                        continue;
                    if (Overlap(boxes[i], boxes[j]))
                        now[(a, b)] = a.isTrigger || b.isTrigger;
                }
            // Only trigger pairs get a stay message here; touching colliders get no
            // OnCollisionStay, which Unity sends every physics step while the contact lasts.
            foreach (var pair in now)
            {
                bool began = !contacts.ContainsKey(pair.Key);
                if (pair.Value)
                    Trigger(pair.Key, began ? "OnTriggerEnter" : "OnTriggerStay");
                else if (began)
                    Collide(pair.Key, "OnCollisionEnter");
            }
            foreach (var pair in contacts)
                if (!now.ContainsKey(pair.Key) && pair.Key.Item1 != null && pair.Key.Item2 != null)
                {
                    if (pair.Value)
                        Trigger(pair.Key, "OnTriggerExit");
                    else
                        Collide(pair.Key, "OnCollisionExit");
                }
            contacts.Clear();
            foreach (var pair in now)
                contacts[pair.Key] = pair.Value;
        }

        internal static void Reset()
        {
            contacts.Clear();
            ignoredLayers.Clear();
        }

        static void Trigger((Collider, Collider) pair, string message)
        {
            Send(pair.Item1, message, pair.Item2);
            Send(pair.Item2, message, pair.Item1);
        }

        // The contact is the middle of where the boxes overlap.
        static void Collide((Collider, Collider) pair, string message)
        {
            Bounds a = pair.Item1.bounds, b = pair.Item2.bounds;
            Vector3 point = (Vector3.Max(a.min, b.min) + Vector3.Min(a.max, b.max)) / 2f;
            Send(pair.Item1, message, Contact(pair.Item2, point, (a.center - b.center).normalized));
            Send(pair.Item2, message, Contact(pair.Item1, point, (b.center - a.center).normalized));
        }

        static Collision Contact(Collider other, Vector3 point, Vector3 normal)
        {
            return new Collision
            {
                gameObject = other.attachedRigidbody?.gameObject ?? other.gameObject, collider = other,
                contacts = new[] { new ContactPoint { point = point, normal = normal } }
            };
        }

        // The message goes to the collider's object and, if elsewhere, to its rigidbody's object.
        static void Send(Collider to, string message, object arg)
        {
            var targets = new List<GameObject> { to.gameObject };
            Rigidbody body = to.attachedRigidbody;
            if (body != null && body.gameObject != to.gameObject)
                targets.Add(body.gameObject);
            // Disabled MonoBehaviours are skipped here, whereas Unity sends collision and trigger
            // messages to disabled MonoBehaviours as well.
            foreach (GameObject go in targets)
                foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>())
                    if (mb != null && mb.enabled && go.activeInHierarchy)
                        Engine.Call(mb, message, arg);
        }
    }
}
