// Stand-in for the Unity engine's physics: plain spheres and boxes, no physics engine; just what the plug-in calls.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct LayerMask
    {
        public int value;

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
        public Collider collider;
    }

    /// <summary>
    /// These are plain data: nothing applies velocity or mass, so the body never moves by itself,
    /// unlike Unity's Rigidbody.
    /// </summary>
    public class Rigidbody : Component
    {
        public bool freezeRotation;
        public bool isKinematic;
        public Vector3 velocity;
        public float mass = 1f;
    }

    public abstract class Collider : Component
    {
        public bool isTrigger;
        public bool enabled = true;

        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        internal bool isActive => enabled && !destroyed && gameObject.isLive && gameObject.activeInHierarchy;

        /// <summary>The nearest point of the shape to p (p itself when inside).</summary>
        internal abstract Vector3 ClosestPoint(Vector3 p);

        /// <summary>Ray against the shape grown by <paramref name="inflate"/>; a start inside hits at distance 0.</summary>
        internal abstract bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, float inflate, out float distance, out Vector3 normal);

        internal bool OverlapsSphere(Vector3 center, float radius) => (ClosestPoint(center) - center).sqrMagnitude <= radius * radius;

        /// <summary>Round shapes against an axis-aligned box (boxes override this).</summary>
        internal virtual bool OverlapsBox(Vector3 min, Vector3 max)
        {
            Shape(out Vector3 center, out float r);
            return (center - Geometry.ClampToBox(center, min, max)).sqrMagnitude <= r * r;
        }

        internal bool Overlaps(Collider other)
        {
            if (other is BoxCollider || other is MeshCollider)
            {
                Geometry.Box(other, out Vector3 min, out Vector3 max);
                return OverlapsBox(min, max);
            }
            other.Shape(out Vector3 center, out float r);
            return (ClosestPoint(center) - center).sqrMagnitude <= r * r;
        }

        /// <summary>Round shapes as a centre with a radius.</summary>
        internal virtual void Shape(out Vector3 center, out float radius)
        {
            center = transform.position;
            radius = 0f;
        }

        internal float MaxScale
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
            }
        }
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;
        public Vector3 center;

        internal override void Shape(out Vector3 c, out float r)
        {
            c = transform.TransformPoint(center);
            r = radius * MaxScale;
        }

        internal override Vector3 ClosestPoint(Vector3 p) => Geometry.ClosestOnRound(this, p);

        internal override bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, float inflate, out float distance, out Vector3 normal)
        {
            return Geometry.RaycastRound(this, origin, direction, maxDistance, inflate, out distance, out normal);
        }
    }

    /// <summary>An axis-aligned box in world space.</summary>
    public class BoxCollider : Collider
    {
        public Vector3 size = Vector3.one;
        public Vector3 center;

        internal override Vector3 ClosestPoint(Vector3 p)
        {
            Geometry.Box(this, out Vector3 min, out Vector3 max);
            return Geometry.ClampToBox(p, min, max);
        }

        internal override bool OverlapsBox(Vector3 min, Vector3 max) => Geometry.BoxesOverlap(this, min, max);

        internal override bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, float inflate, out float distance, out Vector3 normal)
        {
            return Geometry.RaycastBox(this, origin, direction, maxDistance, inflate, out distance, out normal);
        }
    }

    /// <summary>A mesh is treated as a unit box scaled by the object's scale, axis-aligned.</summary>
    public class MeshCollider : BoxCollider
    {
    }

    public static class Physics
    {
        static readonly HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        // A collider the ray starts inside is not hit.
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            bool found = false;
            Vector3 direction = ray.direction.normalized;
            foreach (Collider c in Colliders(layerMask))
            {
                // Trigger colliders are skipped on every ray here, whereas Unity by default also
                // returns triggers from raycasts.
                if (!c.isTrigger && !c.OverlapsSphere(ray.origin, 0f) && c.Raycast(ray.origin, direction, maxDistance, 0f, out float d, out Vector3 n) && (!found || d < hitInfo.distance))
                {
                    found = true;
                    hitInfo = new RaycastHit { point = ray.origin + direction * d, normal = n, distance = d, collider = c };
                }
            }
            return found;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask)
        {
            // Triggers are left out here, whereas Unity's OverlapSphere includes them by default.
            return Colliders(layerMask).Where(c => !c.isTrigger && c.OverlapsSphere(position, radius)).ToArray();
        }

        /// <summary>Active colliders of live objects on the layers of the mask.</summary>
        internal static IEnumerable<Collider> Colliders(int layerMask)
        {
            return World.Live.Where(g => g.activeInHierarchy && (layerMask & (1 << g.layer)) != 0)
                .SelectMany(g => g.GetComponents<Collider>()).Where(c => c.isActive);
        }

        /// <summary>Sends OnTriggerEnter to a trigger's object (and its rigidbody's) when a solid collider starts touching it.</summary>
        internal static void Simulate()
        {
            // Only OnTriggerEnter is sent, and only to the trigger's side. Unity also sends
            // OnTriggerStay and OnTriggerExit, sends to both objects and needs a rigidbody on one
            // of them; none of that happens here, and no collision messages are ever sent.
            List<Collider> all = Colliders(~0).ToList();
            var now = new HashSet<(Collider, Collider)>();
            foreach (Collider trigger in all.Where(c => c.isTrigger))
            {
                Rigidbody body = trigger.attachedRigidbody;
                foreach (Collider other in all)
                {
                    if (other.isTrigger || other.gameObject == trigger.gameObject || (body && other.attachedRigidbody == body) || !trigger.Overlaps(other))
                    {
                        continue;
                    }
                    now.Add((trigger, other));
                    if (touching.Contains((trigger, other)))
                    {
                        continue;
                    }
                    Notify(trigger.gameObject, other);
                    if (body && body.gameObject != trigger.gameObject)
                    {
                        Notify(body.gameObject, other);
                    }
                }
            }
            touching.Clear();
            touching.UnionWith(now);
        }

        static void Notify(GameObject target, Collider other)
        {
            foreach (Behaviour b in target.GetComponents<Behaviour>())
            {
                // Disabled behaviours are skipped here, whereas Unity delivers trigger messages to
                // disabled MonoBehaviours as well.
                if (b && b.enabled && target && target.activeInHierarchy)
                {
                    World.Send(b, "OnTriggerEnter", other);
                }
            }
        }
    }

    /// <summary>Shape helpers for the colliders above.</summary>
    internal static class Geometry
    {
        internal static Vector3 ClampToBox(Vector3 p, Vector3 min, Vector3 max)
        {
            return new Vector3(Mathf.Clamp(p.x, min.x, max.x), Mathf.Clamp(p.y, min.y, max.y), Mathf.Clamp(p.z, min.z, max.z));
        }

        internal static void Box(Collider c, out Vector3 min, out Vector3 max)
        {
            // Only position and lossyScale are used, so rotation never turns the box, unlike
            // Unity's oriented box and mesh colliders.
            Vector3 s = c.transform.lossyScale;
            s = new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z));
            Vector3 center = c.transform.position;
            Vector3 size = s;
            if (c is BoxCollider box)
            {
                center = c.transform.TransformPoint(box.center);
                size = Vector3.Scale(box.size, s);
            }
            min = center - size * 0.5f;
            max = center + size * 0.5f;
        }

        internal static bool BoxesOverlap(Collider c, Vector3 min, Vector3 max)
        {
            Box(c, out Vector3 a, out Vector3 b);
            return a.x <= max.x && b.x >= min.x && a.y <= max.y && b.y >= min.y && a.z <= max.z && b.z >= min.z;
        }

        internal static Vector3 ClosestOnRound(Collider c, Vector3 p)
        {
            c.Shape(out Vector3 core, out float r);
            Vector3 offset = p - core;
            return offset.sqrMagnitude <= r * r ? p : core + offset.normalized * r;
        }

        /// <summary>Ray against a sphere.</summary>
        internal static bool RaycastRound(Collider c, Vector3 origin, Vector3 direction, float maxDistance, float inflate, out float distance, out Vector3 normal)
        {
            c.Shape(out Vector3 center, out float r);
            r += inflate;
            distance = 0f;
            normal = -direction;
            Vector3 m = origin - center;
            float c0 = m.sqrMagnitude - r * r;
            if (c0 <= 0f)
            {
                return true;
            }
            float bDot = Vector3.Dot(m, direction);
            float disc = bDot * bDot - c0;
            if (bDot > 0f || disc < 0f)
            {
                return false;
            }
            distance = -bDot - Mathf.Sqrt(disc);
            if (distance > maxDistance)
            {
                return false;
            }
            normal = (origin + direction * distance - center).normalized;
            return true;
        }

        internal static bool RaycastBox(Collider c, Vector3 origin, Vector3 direction, float maxDistance, float inflate, out float distance, out Vector3 normal)
        {
            Box(c, out Vector3 min, out Vector3 max);
            Vector3 grow = Vector3.one * inflate;
            min -= grow;
            max += grow;
            distance = 0f;
            normal = -direction;
            float tMin = 0f;
            float tMax = maxDistance;
            int axisHit = -1;
            float[] o = { origin.x, origin.y, origin.z };
            float[] d = { direction.x, direction.y, direction.z };
            float[] lo = { min.x, min.y, min.z };
            float[] hi = { max.x, max.y, max.z };
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Abs(d[i]) < 1e-9f)
                {
                    if (o[i] < lo[i] || o[i] > hi[i])
                    {
                        return false;
                    }
                    continue;
                }
                float t1 = (lo[i] - o[i]) / d[i];
                float t2 = (hi[i] - o[i]) / d[i];
                if (t1 > t2)
                {
                    (t1, t2) = (t2, t1);
                }
                if (t1 > tMin)
                {
                    tMin = t1;
                    axisHit = i;
                }
                tMax = Mathf.Min(tMax, t2);
                if (tMin > tMax)
                {
                    return false;
                }
            }
            distance = tMin;
            if (axisHit >= 0)
            {
                float sign = d[axisHit] > 0f ? -1f : 1f;
                normal = axisHit == 0 ? new Vector3(sign, 0f, 0f) : axisHit == 1 ? new Vector3(0f, sign, 0f) : new Vector3(0f, 0f, sign);
            }
            return true;
        }
    }
}
