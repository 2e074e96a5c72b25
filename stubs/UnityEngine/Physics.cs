// Stand-in for the Unity engine's physics queries: box, sphere and capsule colliders in world space, ray casts
// against them, and CharacterController.Move with ground, ceiling and wall contact. No rigid-body simulation.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    [Flags] public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }

    public struct Ray
    {
        Vector3 _direction;
        public Vector3 origin;
        public Vector3 direction { get { return _direction; } set { _direction = value.normalized; } }
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; _direction = direction.normalized; }
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public float distance { get; internal set; }
        public Vector3 normal { get; internal set; }
        public Vector3 point { get; internal set; }
    }

    public class ControllerColliderHit
    {
        public Vector3 point { get; internal set; }
        public Collider collider { get; internal set; }
    }

    public static class LayerMask
    {
        public static int NameToLayer(string name)
        {
            // Only these three names are known, and any other gives -1; Unity also knows the
            // layers a project adds under its own names.
            switch (name) { case "Default": return 0; case "Ignore Raycast": return 2; case "Player": return 8; default: return -1; }
        }
    }

    public abstract class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
        // Distance along a unit ray to the surface, for a ray that starts outside.
        internal abstract bool Intersect(Vector3 o, Vector3 d, out float t, out Vector3 normal);
        internal abstract Bounds WorldBounds();
        public Bounds bounds { get { return WorldBounds(); } }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
        internal override bool Intersect(Vector3 o, Vector3 d, out float t, out Vector3 normal)
        {
            Matrix4x4 w2l = transform.worldToLocalMatrix;
            Vector3 lo = w2l.MultiplyPoint(o), ld = w2l.MultiplyVector(d);
            Vector3 min = center - size * 0.5f, max = center + size * 0.5f;
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity; int axis = -1; float sign = 0;
            float[] lo3 = { lo.x, lo.y, lo.z }, ld3 = { ld.x, ld.y, ld.z }, mn = { min.x, min.y, min.z }, mx = { max.x, max.y, max.z };
            t = 0; normal = Vector3.zero;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(ld3[i]) < 1e-9f) { if (lo3[i] < mn[i] || lo3[i] > mx[i]) return false; continue; }
                float t1 = (mn[i] - lo3[i]) / ld3[i], t2 = (mx[i] - lo3[i]) / ld3[i];
                float s = -1;
                if (t1 > t2) { float tmp = t1; t1 = t2; t2 = tmp; s = 1; }
                if (t1 > tmin) { tmin = t1; axis = i; sign = s; }
                if (t2 < tmax) tmax = t2;
                if (tmin > tmax) return false;
            }
            if (axis < 0 || tmin < 0) return false;
            t = tmin;
            Vector3 ln = axis == 0 ? new Vector3(sign, 0, 0) : axis == 1 ? new Vector3(0, sign, 0) : new Vector3(0, 0, sign);
            normal = transform.rotation * ln;
            return true;
        }
        internal override Bounds WorldBounds()
        {
            Vector3 s = transform.lossyScale;
            return new Bounds(transform.TransformPoint(center), new Vector3(Math.Abs(size.x * s.x), Math.Abs(size.y * s.y), Math.Abs(size.z * s.z)));
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        internal float WorldRadius { get { Vector3 s = transform.lossyScale; return radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z))); } }
        internal override bool Intersect(Vector3 o, Vector3 d, out float t, out Vector3 normal)
        {
            Vector3 c = transform.TransformPoint(center);
            return Shapes.Sphere(o, d, c, WorldRadius, out t, out normal);
        }
        internal override Bounds WorldBounds() { float r = WorldRadius * 2; return new Bounds(transform.TransformPoint(center), new Vector3(r, r, r)); }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f, height = 2f;
        internal override bool Intersect(Vector3 o, Vector3 d, out float t, out Vector3 normal)
        {
            return Shapes.Capsule(transform, center, radius, height, o, d, out t, out normal);
        }
        /// <summary>
        /// The box is taken as upright and unscaled, sized from radius and height as they are set;
        /// Unity's bounds follow the collider's world rotation and scale.
        /// </summary>
        internal override Bounds WorldBounds() { return new Bounds(transform.TransformPoint(center), new Vector3(radius * 2, height, radius * 2)); }
    }

    public class CharacterController : Collider
    {
        public Vector3 center;
        /// <summary>
        /// slopeLimit is not read by Move below, where Unity uses it to decide which slopes the
        /// controller may walk up.
        /// </summary>
        public float height = 2f, radius = 0.5f, slopeLimit = 45f;
        public bool isGrounded { get; private set; }
        const float Skin = 0.08f;

        internal override bool Intersect(Vector3 o, Vector3 d, out float t, out Vector3 normal)
        {
            return Shapes.Capsule(transform, center, radius, height, o, d, out t, out normal);
        }
        internal override Bounds WorldBounds() { return new Bounds(transform.TransformPoint(center), new Vector3(radius * 2, height, radius * 2)); }

        /// <summary>
        /// Unity's controller sweeps the whole capsule, slides along what it meets and steps up
        /// small ledges; this one casts single rays instead. Horizontal motion stops short of the
        /// first hit at body or knee height, with no sliding or step up, and then one vertical ray
        /// from the centre handles ground or ceiling. Example: moving 1 toward a wall 0.8 away with
        /// radius 0.5 leaves len at 0.3.
        /// </summary>
        public CollisionFlags Move(Vector3 motion)
        {
            CollisionFlags flags = CollisionFlags.None;
            Vector3 mid = transform.position + center;
            float half = height * 0.5f;
            RaycastHit hit; RaycastHit? contact = null;
            Vector3 flat = new Vector3(motion.x, 0, motion.z);
            float len = flat.magnitude;
            if (len > 1e-6f)
            {
                Vector3 dir = flat / len;
                // body and knee height
                foreach (float h in new[] { 0f, -half + 0.35f })
                    if (Physics.Cast(mid + Vector3.up * h, dir, out hit, len + radius, Physics.DefaultMask, transform))
                    {
                        len = Math.Max(0, Math.Min(len, hit.distance - radius));
                        flags |= CollisionFlags.Sides; contact = hit;
                    }
                mid += dir * len;
            }
            float dy = motion.y;
            if (dy <= 0)
            {
                // Walking off an edge that still lies under the capsule's rim finds no ground
                // here, since only the point straight below the centre is tested.
                if (Physics.Cast(mid, Vector3.down, out hit, half - dy + Skin, Physics.DefaultMask, transform))
                {
                    dy = -(hit.distance - half);
                    flags |= CollisionFlags.Below; contact = hit;
                }
            }
            else if (Physics.Cast(mid, Vector3.up, out hit, half + dy, Physics.DefaultMask, transform))
            {
                dy = Math.Max(0, hit.distance - half);
                flags |= CollisionFlags.Above; contact = hit;
            }
            mid.y += dy;
            transform.position = mid - center;
            isGrounded = (flags & CollisionFlags.Below) != 0;
            if (contact.HasValue)
                gameObject.SendMessage("OnControllerColliderHit", new ControllerColliderHit { point = contact.Value.point, collider = contact.Value.collider }, SendMessageOptions.DontRequireReceiver);
            return flags;
        }
    }

    internal static class Shapes
    {
        internal static bool Sphere(Vector3 o, Vector3 d, Vector3 c, float r, out float t, out Vector3 normal)
        {
            t = 0; normal = Vector3.zero;
            Vector3 oc = o - c;
            float b = Vector3.Dot(oc, d), cc = oc.sqrMagnitude - r * r;
            if (cc < 0) return false;
            float h = b * b - cc;
            if (h < 0) return false;
            t = -b - (float)Math.Sqrt(h);
            if (t < 0) return false;
            normal = (o + d * t - c).normalized;
            return true;
        }

        internal static bool Capsule(Transform tr, Vector3 center, float radius, float height, Vector3 o, Vector3 d, out float t, out Vector3 normal)
        {
            t = 0; normal = Vector3.zero;
            Vector3 c = tr.TransformPoint(center), up = tr.up;
            float seg = Math.Max(0, height * 0.5f - radius);
            Vector3 a = c - up * seg, b = c + up * seg, ba = b - a, oa = o - a;
            float baba = Vector3.Dot(ba, ba);
            if (baba < 1e-9f) return Sphere(o, d, c, radius, out t, out normal);
            // starting inside: no hit, as Unity
            float proj = Mathf.Clamp(Vector3.Dot(oa, ba) / baba, 0, 1);
            if ((o - (a + ba * proj)).sqrMagnitude < radius * radius) return false;
            float bard = Vector3.Dot(ba, d), baoa = Vector3.Dot(ba, oa), rdoa = Vector3.Dot(d, oa), oaoa = Vector3.Dot(oa, oa);
            float k2 = baba - bard * bard, k1 = baba * rdoa - baoa * bard, k0 = baba * oaoa - baoa * baoa - radius * radius * baba;
            float h = k1 * k1 - k2 * k0;
            if (h >= 0 && Math.Abs(k2) > 1e-9f)
            {
                float tt = (-k1 - (float)Math.Sqrt(h)) / k2, y = baoa + tt * bard;
                if (tt >= 0 && y > 0 && y < baba) { t = tt; Vector3 p = o + d * t; normal = (p - (a + ba * (y / baba))).normalized; return true; }
            }
            float t1, t2; Vector3 n1, n2;
            bool h1 = Sphere(o, d, a, radius, out t1, out n1), h2 = Sphere(o, d, b, radius, out t2, out n2);
            if (h1 && (!h2 || t1 <= t2)) { t = t1; normal = n1; return true; }
            if (h2) { t = t2; normal = n2; return true; }
            return false;
        }
    }

    public static class Physics
    {
        internal const int DefaultMask = ~(1 << 2);

        // The nearest collider along the ray; `self` and its children are skipped, as are triggers when moving.
        internal static bool Cast(Vector3 o, Vector3 d, out RaycastHit hit, float maxDist, int mask, Transform self = null)
        {
            hit = new RaycastHit();
            d = d.normalized;
            float best = float.PositiveInfinity;
            foreach (GameObject go in World.Live())
            {
                if (!go.activeInHierarchy || (mask & (1 << go.layer)) == 0) continue;
                if (self != null && IsUnder(go.transform, self)) continue;
                foreach (Collider c in go._components.OfType<Collider>())
                {
                    if (!c.enabled || (self != null && c.isTrigger)) continue;
                    float t; Vector3 n;
                    if (c.Intersect(o, d, out t, out n) && t <= maxDist && t < best)
                    {
                        best = t;
                        hit = new RaycastHit { collider = c, distance = t, normal = n, point = o + d * t };
                    }
                }
            }
            return best < float.PositiveInfinity;
        }
        static bool IsUnder(Transform t, Transform root) { for (; t != null; t = t.parent) if (t == root) return true; return false; }

        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance) { return Cast(ray.origin, ray.direction, out hit, maxDistance, DefaultMask); }
        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance, int layerMask) { return Cast(ray.origin, ray.direction, out hit, maxDistance, layerMask); }
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance) { RaycastHit h; return Cast(origin, direction, out h, maxDistance, DefaultMask); }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit) { return Cast(origin, direction, out hit, float.PositiveInfinity, DefaultMask); }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance) { return Cast(origin, direction, out hit, maxDistance, DefaultMask); }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance, int layerMask) { return Cast(origin, direction, out hit, maxDistance, layerMask); }
    }
}
