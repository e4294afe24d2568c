// Stand-in for Unity physics: colliders keep their boxes; queries (Raycast, RaycastAll,
// OverlapBox, CheckBox) test the world-space bounds of the enabled colliders on active objects,
// so they hit nothing unless an object is there (and a ray misses the collider it starts in). A
// Rigidbody2D moves its transform by its velocity (and gravity) each fixed step. Collision and
// trigger messages are not raised by a solver: the host sends them (Engine.SendMessage).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    [Serializable]
    public struct Bounds
    {
        public Vector3 center;
        public Vector3 size;

        public Bounds(Vector3 center, Vector3 size) { this.center = center; this.size = size; }

        public Vector3 extents { get { return size * 0.5f; } }
        public Vector3 min { get { return center - extents; } }
        public Vector3 max { get { return center + extents; } }

        internal bool Intersects(Bounds other)
        {
            Vector3 a0 = min, a1 = max, b0 = other.min, b1 = other.max;
            return a0.x <= b1.x && a1.x >= b0.x && a0.y <= b1.y && a1.y >= b0.y && a0.z <= b1.z && a1.z >= b0.z;
        }

        /// <summary>The axis-aligned box around a box given in a transform's local space.</summary>
        internal static Bounds OfBox(Transform t, Vector3 localCenter, Vector3 localSize)
        {
            return OfBox(t.TransformPoint(localCenter), Vector3.Scale(localSize, t.lossyScale) * 0.5f, t.rotation);
        }

        internal static Bounds OfBox(Vector3 center, Vector3 halfExtents, Quaternion rotation)
        {
            Vector3 e = Vector3.zero;
            foreach (Vector3 axis in new[] { Vector3.right * halfExtents.x, Vector3.up * halfExtents.y, Vector3.forward * halfExtents.z })
            {
                Vector3 w = rotation * axis;
                e += new Vector3(Math.Abs(w.x), Math.Abs(w.y), Math.Abs(w.z));
            }
            return new Bounds(center, e * 2f);
        }

        internal bool Contains(Vector3 p)
        {
            Vector3 a = min, b = max;
            return p.x >= a.x && p.x <= b.x && p.y >= a.y && p.y <= b.y && p.z >= a.z && p.z <= b.z;
        }

        /// <summary>Distance along the ray to the box, or -1 when the ray misses it.</summary>
        internal float Enter(Ray ray)
        {
            float near = 0f, far = float.MaxValue;
            float[] o = { ray.origin.x, ray.origin.y, ray.origin.z };
            float[] d = { ray.direction.x, ray.direction.y, ray.direction.z };
            float[] lo = { min.x, min.y, min.z };
            float[] hi = { max.x, max.y, max.z };
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-8f)
                {
                    if (o[i] < lo[i] || o[i] > hi[i]) return -1f;
                    continue;
                }
                float t1 = (lo[i] - o[i]) / d[i], t2 = (hi[i] - o[i]) / d[i];
                near = Math.Max(near, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
                if (near > far) return -1f;
            }
            return near;
        }
    }

    public struct Ray
    {
        public Vector3 origin;
        public Vector3 direction;

        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }

        public Vector3 GetPoint(float distance) { return origin + direction * distance; }
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
        /// <summary>
        /// This is always the collider's own transform here, whereas Unity gives the transform of
        /// the hit collider's rigidbody when it has one.
        /// </summary>
        public Transform transform { get { return collider == null ? null : collider.transform; } }
    }

    public struct LayerMask
    {
        public int value;

        public static implicit operator int(LayerMask mask) { return mask.value; }
        public static implicit operator LayerMask(int value) { return new LayerMask { value = value }; }
    }

    public class Collider : Component
    {
        private bool isEnabled = true;

        public bool enabled { get { return isEnabled; } set { isEnabled = value; } }

        /// <summary>World-space bounds: a point at the transform, unless the collider has a box.</summary>
        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;

        public override Bounds bounds { get { return Bounds.OfBox(transform, center, size); } }
    }

    public class Collider2D : Behaviour { }

    public class Collision2D
    {
        /// <summary>Host: a collision with the given collider, to send as OnCollisionEnter2D.</summary>
        public Collision2D(Collider2D collider) { this.collider = collider; }

        public Collider2D collider { get; private set; }
        public GameObject gameObject { get { return collider.gameObject; } }
    }

    public class Rigidbody2D : Component, Engine.ITicked
    {
        private const float Gravity = -9.81f;

        public Vector2 velocity;

        /// <summary>
        /// Gravity is added on every step with no gravity scale, mass, drag or body type, whereas
        /// Unity scales Physics2D.gravity by the body's gravityScale and leaves kinematic bodies
        /// unmoved by it.
        /// </summary>
        void Engine.ITicked.FixedTick()
        {
            velocity += new Vector2(0f, Gravity * Time.deltaTime);
            transform.position += (Vector3)(velocity * Time.deltaTime);
        }

        void Engine.ITicked.Tick() { }
    }

    public static class Physics
    {
        private const int DefaultRaycastLayers = ~(1 << 2);

        private static IEnumerable<Collider> Active(int layerMask)
        {
            return Engine.Objects.ToList().Where(g => g.activeInHierarchy && (layerMask & (1 << g.layer)) != 0)
                .SelectMany(g => g.components.OfType<Collider>()).Where(c => c.enabled);
        }

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance) { return RaycastAll(ray, maxDistance, DefaultRaycastLayers); }

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance) { return RaycastAll(new Ray(origin, direction), maxDistance, DefaultRaycastLayers); }

        private static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask)
        {
            var hits = new List<RaycastHit>();
            foreach (Collider c in Active(layerMask))
            {
                // As in the engine, a ray that starts inside a collider does not hit it.
                if (c.bounds.Contains(ray.origin)) continue;
                float at = c.bounds.Enter(ray);
                if (at >= 0f && at <= maxDistance) hits.Add(new RaycastHit { collider = c, point = ray.GetPoint(at), distance = at });
            }
            return hits.ToArray();
        }

        /// <summary>The nearest hit within maxDistance.</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance) { return Raycast(origin, direction, out hitInfo, maxDistance, DefaultRaycastLayers); }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            RaycastHit[] hits = RaycastAll(new Ray(origin, direction), maxDistance, layerMask);
            hitInfo = hits.OrderBy(h => h.distance).FirstOrDefault();
            return hits.Length > 0;
        }

        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation) { return OverlapBox(center, halfExtents, orientation, DefaultRaycastLayers); }

        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask)
        {
            // A rotated query box is widened here to the axis-aligned box around it, so colliders
            // near its corners count as overlaps, unlike Unity, which tests the oriented box
            // itself.
            Bounds box = Bounds.OfBox(center, halfExtents, orientation);
            return Active(layerMask).Where(c => c.bounds.Intersects(box)).ToArray();
        }

        public static bool CheckBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask)
        {
            return OverlapBox(center, halfExtents, orientation, layerMask).Length > 0;
        }
    }
}
