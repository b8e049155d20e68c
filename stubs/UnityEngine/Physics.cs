// Stand-in for Unity's physics, written from the game's calls; not Unity's code. Bodies move only as the
// game (or the UnityCar stand-in) moves them; colliders are their bounds. Rays and sphere casts hit the
// enabled colliders of the layers asked for, and each physics step sends OnTriggerEnter/OnTriggerExit to
// both objects when a trigger and a collider with a Rigidbody (on it or a parent) start or stop overlapping.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public class Rigidbody : Component
    {
        public Vector3 velocity, angularVelocity;
        public bool isKinematic;
        public float mass = 1f;
    }

    public class CharacterController : Collider
    {
        public Vector3 velocity;

        public bool SimpleMove(Vector3 speed)
        {
            velocity = speed;
            transform.position += speed * Time.deltaTime;
            return true;
        }
    }

    public class Joint : Component
    {
        public Rigidbody connectedBody;
        public float breakForce = float.PositiveInfinity, breakTorque = float.PositiveInfinity;
    }

    public class HingeJoint : Joint { }
    public class ConfigurableJoint : Joint { }

    public struct LayerMask
    {
        public int value;

        public static implicit operator int(LayerMask m) { return m.value; }
        public static implicit operator LayerMask(int v) { return new LayerMask { value = v }; }
    }

    public struct Ray
    {
        public Vector3 origin, direction;

        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
    }

    public struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
        public Collider collider;

        public Transform transform { get { return collider != null ? collider.transform : null; } }
    }

    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);

        static readonly HashSet<KeyValuePair<Collider, Collider>> _touching = new HashSet<KeyValuePair<Collider, Collider>>();

        public static void IgnoreCollision(Collider a, Collider b, bool ignore = true) { }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            return Raycast(origin, direction, out RaycastHit hit, maxDistance, layerMask, q);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance, int layerMask, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            return SphereCast(origin, 0f, direction, out hit, maxDistance, layerMask, q);
        }

        /// <summary>The nearest collider whose bounds, grown by the radius, the ray meets within the distance.</summary>
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hit, float maxDistance, int layerMask, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            hit = new RaycastHit { distance = float.MaxValue };
            Vector3 d = direction.normalized;
            foreach (Collider c in Object.FindObjectsOfType<Collider>())
            {
                if (!c.enabled || !c.gameObject.activeInHierarchy || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                if (c.isTrigger && q == QueryTriggerInteraction.Ignore) continue;
                Bounds b = c.bounds;
                b.Expand(radius * 2f);
                float t;
                if (Enter(b, origin, d, out t) && t <= maxDistance && t < hit.distance)
                {
                    hit = new RaycastHit { point = origin + d * t, normal = -d, distance = t, collider = c };
                }
            }
            return hit.collider != null;
        }

        /// <summary>Where the ray enters the box; a ray that starts inside it (not on its face) misses it, as in Unity.</summary>
        internal static bool Enter(Bounds b, Vector3 o, Vector3 d, out float t)
        {
            float near = float.MinValue, far = float.MaxValue;
            for (int i = 0; i < 3; i++)
            {
                float lo = b.min[i], hi = b.max[i];
                if (Math.Abs(d[i]) < 1e-6f)
                {
                    if (o[i] < lo || o[i] > hi) { t = 0f; return false; }
                    continue;
                }
                float a = (lo - o[i]) / d[i], z = (hi - o[i]) / d[i];
                near = Math.Max(near, Math.Min(a, z));
                far = Math.Min(far, Math.Max(a, z));
            }
            t = near;
            return near >= 0f && near <= far;
        }

        /// <summary>One physics step of trigger messages.</summary>
        internal static void Step()
        {
            var now = new HashSet<KeyValuePair<Collider, Collider>>();
            Collider[] all = Object.FindObjectsOfType<Collider>();
            for (int i = 0; i < all.Length; i++)
            {
                Collider trigger = all[i];
                if (!trigger.isTrigger || !Live(trigger)) continue;
                for (int j = 0; j < all.Length; j++)
                {
                    Collider other = all[j];
                    if (j == i || (other.isTrigger && j < i) || !Live(other) || other.transform.root == trigger.transform.root) continue;
                    if (other.GetComponentInParent<Rigidbody>() == null && trigger.GetComponentInParent<Rigidbody>() == null) continue;
                    if (trigger.bounds.Intersects(other.bounds)) now.Add(new KeyValuePair<Collider, Collider>(trigger, other));
                }
            }
            foreach (var p in now) if (!_touching.Contains(p)) Send(p, "OnTriggerEnter");
            foreach (var p in _touching) if (!now.Contains(p) && p.Key != null && p.Value != null) Send(p, "OnTriggerExit");
            _touching.Clear();
            _touching.UnionWith(now);
        }

        static bool Live(Collider c) { return c != null && c.enabled && c.gameObject.activeInHierarchy; }

        /// <summary>To each collider's object and, when another, to the object of its Rigidbody.</summary>
        static void Send(KeyValuePair<Collider, Collider> p, string message)
        {
            foreach (var c in new[] { p, new KeyValuePair<Collider, Collider>(p.Value, p.Key) })
            {
                c.Key.gameObject.SendMessage(message, c.Value);
                Rigidbody body = c.Key.GetComponentInParent<Rigidbody>();
                if (body != null && body.gameObject != c.Key.gameObject) body.gameObject.SendMessage(message, c.Value);
            }
        }
    }
}
