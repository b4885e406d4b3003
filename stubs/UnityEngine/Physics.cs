// Stand-in for UnityEngine's physics: rigidbodies, sphere and axis-aligned box colliders, contacts,
// collision and trigger messages, raycasts and overlap queries. Plain, enough for the game's rules.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode
    {
        Force,
        Impulse
    }

    public class Rigidbody : Component
    {
        public Vector3 linearVelocity;
        public bool isKinematic;
        public float linearDamping;
        internal Vector3 _force;

        /// <summary>
        /// There is no mass in this stub: Impulse adds the force straight to linearVelocity and
        /// Force is applied as an acceleration in Simulate, where Unity divides both by the body's
        /// mass.
        /// </summary>
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic)
            {
                return;
            }
            if (mode == ForceMode.Impulse)
            {
                linearVelocity += force;
            }
            else
            {
                _force += force;
            }
        }

        /// <summary>
        /// The position is ignored, so no torque arises here, unlike Unity, which also spins the
        /// body when the force acts off its centre of mass.
        /// </summary>
        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode)
        {
            AddForce(force, mode);
        }
    }

    public abstract class Collider : Behaviour
    {
        public bool isTrigger;
        public abstract Vector3 ClosestPoint(Vector3 position);
        internal Rigidbody Body => GetComponentInParent<Rigidbody>();
        internal abstract float RayDistance(Ray ray);
        internal abstract bool Contains(Vector3 point);
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;

        public override Vector3 ClosestPoint(Vector3 position)
        {
            Vector3 offset = position - transform.position;
            return offset.magnitude <= radius ? position : transform.position + offset.normalized * radius;
        }

        internal override bool Contains(Vector3 point) => (point - transform.position).magnitude <= radius;

        internal override float RayDistance(Ray ray)
        {
            Vector3 m = ray.origin - transform.position;
            float b = Vector3.Dot(m, ray.direction);
            float disc = b * b - (m.sqrMagnitude - radius * radius);
            return disc < 0 || -b + MathF.Sqrt(disc) < 0 ? float.PositiveInfinity : Math.Max(0, -b - MathF.Sqrt(disc));
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 size = new Vector3(1, 1, 1);

        internal Vector3 Min => transform.position - size / 2;
        internal Vector3 Max => transform.position + size / 2;

        public override Vector3 ClosestPoint(Vector3 p) => new Vector3(
            Math.Clamp(p.x, Min.x, Max.x), Math.Clamp(p.y, Min.y, Max.y), Math.Clamp(p.z, Min.z, Max.z));

        internal override bool Contains(Vector3 point) => ClosestPoint(point) == point;

        internal override float RayDistance(Ray ray)
        {
            float near = 0, far = float.PositiveInfinity;
            float[] o = { ray.origin.x, ray.origin.y, ray.origin.z }, d = { ray.direction.x, ray.direction.y, ray.direction.z };
            float[] lo = { Min.x, Min.y, Min.z }, hi = { Max.x, Max.y, Max.z };
            for (int i = 0; i < 3; i++)
            {
                if (MathF.Abs(d[i]) < 1e-8f)
                {
                    if (o[i] < lo[i] || o[i] > hi[i])
                    {
                        return float.PositiveInfinity;
                    }
                    continue;
                }
                float t1 = (lo[i] - o[i]) / d[i], t2 = (hi[i] - o[i]) / d[i];
                near = Math.Max(near, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
            }
            return near <= far ? near : float.PositiveInfinity;
        }
    }

    public struct ContactPoint
    {
        public Vector3 point;
    }

    public class Collision
    {
        public Collider collider;
        public ContactPoint[] contacts;
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public float distance;
        public Collider collider;
    }

    public static class Physics
    {
        private const float Skin = 0.02f;
        private static readonly Vector3 Gravity = new Vector3(0, -9.81f, 0);
        private static HashSet<(Collider, Collider)> _touching = new HashSet<(Collider, Collider)>();

        private static List<Collider> Colliders() => Engine.LiveObjects()
            .SelectMany(go => go._components.OfType<Collider>()).Where(c => c.enabled).ToList();

        /// <summary>
        /// With the default mask every layer is hit, and triggers are always skipped here; Unity's
        /// default mask leaves out the Ignore Raycast layer, and its queries hit triggers while
        /// Physics.queriesHitTriggers is on, as it is by default.
        /// </summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = -1)
        {
            var ray = new Ray(origin, direction);
            hitInfo = default;
            float best = maxDistance;
            foreach (Collider c in Colliders().Where(c => !c.isTrigger && (layerMask & 1 << c.gameObject.layer) != 0 && !c.Contains(origin)))
            {
                float distance = c.RayDistance(ray);
                if (distance <= best && distance < float.PositiveInfinity)
                {
                    best = distance;
                    hitInfo = new RaycastHit { point = ray.GetPoint(distance), distance = distance, collider = c };
                }
            }
            return hitInfo.collider != null;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = -1)
        {
            return Raycast(origin, direction, out _, maxDistance, layerMask);
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = -1)
        {
            return Colliders().Where(c => (layerMask & 1 << c.gameObject.layer) != 0
                                          && (c.ClosestPoint(position) - position).magnitude <= radius).ToArray();
        }

        // Separation of a from b along the normal pushing a out of b; negative when they overlap.
        private static float Separation(Collider a, Collider b, out Vector3 normal)
        {
            if (a is SphereCollider sa && b is SphereCollider sb)
            {
                Vector3 offset = a.transform.position - b.transform.position;
                normal = offset.normalized;
                return offset.magnitude - sa.radius - sb.radius;
            }
            if (a is SphereCollider sphere)
            {
                Vector3 centre = a.transform.position;
                var box = (BoxCollider)b;
                Vector3 closest = box.ClosestPoint(centre);
                if (closest == centre)
                {
                    normal = BoxExit(box, centre, out float depth);
                    return -depth - sphere.radius;
                }
                normal = (centre - closest).normalized;
                return (centre - closest).magnitude - sphere.radius;
            }
            if (b is SphereCollider)
            {
                float s = Separation(b, a, out normal);
                normal = -normal;
                return s;
            }
            var ba = (BoxCollider)a;
            var bb = (BoxCollider)b;
            Vector3 delta = a.transform.position - b.transform.position;
            Vector3 overlap = (ba.size + bb.size) / 2 - new Vector3(MathF.Abs(delta.x), MathF.Abs(delta.y), MathF.Abs(delta.z));
            float min = Math.Min(overlap.x, Math.Min(overlap.y, overlap.z));
            normal = min == overlap.y ? new Vector3(0, Math.Sign(delta.y) >= 0 ? 1 : -1, 0)
                : min == overlap.x ? new Vector3(Math.Sign(delta.x) >= 0 ? 1 : -1, 0, 0)
                : new Vector3(0, 0, Math.Sign(delta.z) >= 0 ? 1 : -1);
            return -min;
        }

        private static Vector3 BoxExit(BoxCollider box, Vector3 p, out float depth)
        {
            float up = box.Max.y - p.y, xp = box.Max.x - p.x, xn = p.x - box.Min.x, zp = box.Max.z - p.z, zn = p.z - box.Min.z;
            depth = new[] { up, xp, xn, zp, zn }.Min();
            return depth == up ? Vector3.up : depth == xp ? Vector3.right : depth == xn ? -Vector3.right : depth == zp ? Vector3.forward : -Vector3.forward;
        }

        internal static void Simulate()
        {
            float dt = Time.fixedDeltaTime;
            List<Collider> colliders = Colliders();
            foreach (Rigidbody rb in Engine.LiveObjects().SelectMany(go => go._components.OfType<Rigidbody>()).Where(rb => !rb.isKinematic))
            {
                rb.linearVelocity += (rb._force + Gravity) * dt;
                rb.linearVelocity *= Math.Max(0f, 1f - rb.linearDamping * dt);
                rb._force = Vector3.zero;
                rb.transform.position += rb.linearVelocity * dt;
            }

            var touching = new HashSet<(Collider, Collider)>();
            var entered = new List<(Collider, Collider, Vector3)>();
            for (int i = 0; i < colliders.Count; i++)
            {
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider a = colliders[i], b = colliders[j];
                    if (a.transform.root == b.transform.root)
                    {
                        continue;
                    }
                    float separation = Separation(a, b, out Vector3 normal);
                    bool trigger = a.isTrigger || b.isTrigger;
                    Rigidbody ra = a.Body, rbB = b.Body;
                    bool dynamic = (ra != null && !ra.isKinematic) || (rbB != null && !rbB.isKinematic);
                    // A pair with a trigger is reported here even when neither collider has a
                    // rigidbody, unlike Unity, which sends OnTriggerEnter only when at least one
                    // of the two has one.
                    if (separation > (trigger ? 0 : Skin) || (!trigger && !dynamic))
                    {
                        continue;
                    }
                    touching.Add((a, b));
                    if (!_touching.Contains((a, b)))
                    {
                        entered.Add((a, b, a.ClosestPoint(b.transform.position)));
                    }
                    if (!trigger && separation < 0)
                    {
                        PushOut(ra, normal, -separation, rbB);
                        PushOut(rbB, -normal, -separation, ra);
                    }
                }
            }
            _touching = touching;
            foreach (Rigidbody rb in Engine.LiveObjects().SelectMany(go => go._components.OfType<Rigidbody>()).Where(rb => rb.linearVelocity.sqrMagnitude < 0.01f))
            {
                rb.linearVelocity = Vector3.zero;
            }

            foreach ((Collider a, Collider b, Vector3 point) in entered)
            {
                if (!a.enabled || !b.enabled || a._destroyed || b._destroyed)
                {
                    continue;
                }
                if (a.isTrigger || b.isTrigger)
                {
                    Engine.SendMessage(a.gameObject, "OnTriggerEnter", b);
                    Engine.SendMessage(b.gameObject, "OnTriggerEnter", a);
                }
                else
                {
                    Engine.SendMessage(a.gameObject, "OnCollisionEnter", new Collision { collider = b, contacts = new[] { new ContactPoint { point = point } } });
                    Engine.SendMessage(b.gameObject, "OnCollisionEnter", new Collision { collider = a, contacts = new[] { new ContactPoint { point = point } } });
                }
            }
        }

        private static void PushOut(Rigidbody body, Vector3 normal, float depth, Rigidbody other)
        {
            if (body == null || body.isKinematic)
            {
                return;
            }
            bool shared = other != null && !other.isKinematic;
            body.transform.position += normal * (shared ? depth / 2 : depth);
            float into = Vector3.Dot(body.linearVelocity, normal);
            if (into < 0)
            {
                body.linearVelocity -= normal * into;
            }
        }
    }
}
