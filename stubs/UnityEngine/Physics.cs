// Stand-in for Unity's physics: colliders as world axis-aligned boxes, trigger messages (only where a Rigidbody on either side or an ancestor takes part) and overlap queries, no collision response.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Bounds
    {
        public Vector3 center;
        public Vector3 extents;

        public Vector3 min => center - extents;
        public Vector3 max => center + extents;

        public bool Intersects(Bounds other)
        {
            Vector3 a = min, b = max, c = other.min, d = other.max;
            return a.x <= d.x && b.x >= c.x && a.y <= d.y && b.y >= c.y && a.z <= d.z && b.z >= c.z;
        }

        public float SqrDistance(Vector3 point)
        {
            Vector3 a = min, b = max;
            float dx = Math.Max(Math.Max(a.x - point.x, 0f), point.x - b.x);
            float dy = Math.Max(Math.Max(a.y - point.y, 0f), point.y - b.y);
            float dz = Math.Max(Math.Max(a.z - point.z, 0f), point.z - b.z);
            return dx * dx + dy * dy + dz * dz;
        }
    }

    /// <summary>
    /// Empty here, unlike Unity's LayerMask, which holds a layer bitmask and converts to and from
    /// int.
    /// </summary>
    public struct LayerMask
    {
    }

    public abstract class Collider : Component
    {
        private bool isEnabled = true;
        public bool isTrigger;

        public bool enabled
        {
            get => isEnabled;
            set => isEnabled = value;
        }

        public Bounds bounds
        {
            get
            {
                Transform t = transform;
                Quaternion rotation = t.rotation;
                Vector3 half = LocalExtents();
                Vector3 ax = rotation * new Vector3(half.x, 0f, 0f);
                Vector3 ay = rotation * new Vector3(0f, half.y, 0f);
                Vector3 az = rotation * new Vector3(0f, 0f, half.z);
                Vector3 extents = new Vector3(
                    Math.Abs(ax.x) + Math.Abs(ay.x) + Math.Abs(az.x),
                    Math.Abs(ax.y) + Math.Abs(ay.y) + Math.Abs(az.y),
                    Math.Abs(ax.z) + Math.Abs(ay.z) + Math.Abs(az.z));
                Bounds result;
                result.center = t.position + rotation * LocalCenter();
                result.extents = extents;
                return result;
            }
        }

        internal abstract Vector3 LocalCenter();

        internal abstract Vector3 LocalExtents();
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal override Vector3 LocalCenter() => center;

        internal override Vector3 LocalExtents() => size * 0.5f;
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;

        internal override Vector3 LocalCenter() => center;

        /// <summary>
        /// A sphere is handled as a cube of side twice the radius. Overlap and trigger tests
        /// therefore hit near its corners. Once rotated, its bounds also grow: 45° about y gives an
        /// x extent of about 1.41 × radius. In Unity, sphere bounds stay centre ± radius.
        /// </summary>
        internal override Vector3 LocalExtents() => new Vector3(radius, radius, radius);
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2f;

        internal override Vector3 LocalCenter() => center;

        internal override Vector3 LocalExtents() => new Vector3(radius, Math.Max(height * 0.5f, radius), radius);
    }

    public class Rigidbody : Component
    {
        /// <summary>
        /// Moves the transform at once, unlike Unity, which moves the body during the next physics
        /// step and reports contacts along the way.
        /// </summary>
        public void MovePosition(Vector3 position)
        {
            transform.position = position;
        }
    }

    public static class Physics
    {
        public const int AllLayers = -1;

        private static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        public static Collider[] OverlapSphere(Vector3 position, float radius)
        {
            return OverlapSphere(position, radius, AllLayers);
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask)
        {
            List<Collider> result = new List<Collider>();
            foreach (Collider collider in LiveColliders())
            {
                if ((layerMask & (1 << collider.gameObject.layer)) == 0)
                {
                    continue;
                }
                if (collider.bounds.SqrDistance(position) <= radius * radius)
                {
                    result.Add(collider);
                }
            }
            return result.ToArray();
        }

        private static List<Collider> LiveColliders()
        {
            List<Collider> result = new List<Collider>();
            foreach (Collider collider in Engine.LiveComponents<Collider>())
            {
                if (collider.enabled && collider.gameObject.activeInHierarchy)
                {
                    result.Add(collider);
                }
            }
            return result;
        }

        /// <summary>
        /// Sends only OnTriggerEnter and OnTriggerExit once per step. Unlike Unity, there is no
        /// OnTriggerStay, no OnCollision messages and no pushing apart of solid colliders.
        /// </summary>
        internal static void Step()
        {
            List<Collider> colliders = LiveColliders();
            Bounds[] boxes = new Bounds[colliders.Count];
            bool[] bodies = new bool[colliders.Count];
            for (int i = 0; i < colliders.Count; i++)
            {
                boxes[i] = colliders[i].bounds;
                bodies[i] = HasBody(colliders[i]);
            }
            HashSet<Collider> live = new HashSet<Collider>(colliders);
            HashSet<(Collider, Collider)> now = new HashSet<(Collider, Collider)>();
            List<(Collider, Collider)> entered = new List<(Collider, Collider)>();
            for (int i = 0; i < colliders.Count; i++)
            {
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider a = colliders[i];
                    Collider b = colliders[j];
                    if ((!a.isTrigger && !b.isTrigger) || (!bodies[i] && !bodies[j]))
                    {
                        continue;
                    }
                    if (a.gameObject == b.gameObject || !boxes[i].Intersects(boxes[j]))
                    {
                        continue;
                    }
                    (Collider, Collider) pair = (a, b);
                    now.Add(pair);
                    if (!touching.Contains(pair) && !touching.Contains((b, a)))
                    {
                        entered.Add(pair);
                    }
                }
            }
            List<(Collider, Collider)> exited = new List<(Collider, Collider)>();
            foreach ((Collider a, Collider b) in touching)
            {
                if (now.Contains((a, b)) || now.Contains((b, a)))
                {
                    continue;
                }
                if (live.Contains(a) && live.Contains(b) && (a.isTrigger || b.isTrigger) && a.gameObject != b.gameObject)
                {
                    exited.Add((a, b));
                }
            }
            touching = now;
            foreach ((Collider a, Collider b) in entered)
            {
                Send(a, b, "OnTriggerEnter");
            }
            foreach ((Collider a, Collider b) in exited)
            {
                Send(a, b, "OnTriggerExit");
            }
            // A collider switched off by a message loses its pairs now, as if the step had seen it.
            touching.RemoveWhere(pair => !pair.Item1.enabled || !pair.Item2.enabled);
        }

        private static bool HasBody(Collider collider)
        {
            for (Transform t = collider.transform; t != null; t = t.parentTransform)
            {
                if (t.gameObject.GetComponent<Rigidbody>())
                {
                    return true;
                }
            }
            return false;
        }

        private static void Send(Collider a, Collider b, string message)
        {
            if (!a || !b)
            {
                return;
            }
            Engine.SendToObject(a.gameObject, message, b);
            if (!a || !b)
            {
                return;
            }
            Engine.SendToObject(b.gameObject, message, a);
        }
    }
}
