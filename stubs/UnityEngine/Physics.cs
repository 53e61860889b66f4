// Stand-in für die Unity-Engine (kein Unity-Code): Raycasts gegen BoxCollider; Rigidbodies, Joints und
// Materialien behalten ihre Werte. Es wird nichts simuliert.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }
    public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }
    public enum RigidbodyInterpolation { None, Interpolate, Extrapolate }
    public enum CollisionDetectionMode { Discrete, Continuous, ContinuousDynamic, ContinuousSpeculative }
    public enum ConfigurableJointMotion { Locked, Limited, Free }

    public struct RaycastHit
    {
        public Collider collider;
        public Vector3 point;
        public float distance;
    }

    public class PhysicMaterial : Object { }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
        public PhysicMaterial material;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
    }

    public class CapsuleCollider : Collider
    {
        public float radius = 0.5f, height = 2f;
        public int direction = 1;
    }

    public class Rigidbody : Component
    {
        public float mass = 1f, angularDrag = 0.05f;
        public bool isKinematic;
        public Vector3 velocity;
        public RigidbodyInterpolation interpolation;
        public CollisionDetectionMode collisionDetectionMode;
        public int solverIterations = 6, solverVelocityIterations = 1;

        public Vector3 position { get => transform.position; set => transform.position = value; }
        /// <summary>
        /// This sets the position at once; Unity's MovePosition moves a body during the next
        /// physics step.
        /// </summary>
        public void MovePosition(Vector3 position) => transform.position = position;

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            switch (mode)
            {
                case ForceMode.Force: velocity += force * (Time.deltaTime / mass); break;
                case ForceMode.Acceleration: velocity += force * Time.deltaTime; break;
                case ForceMode.Impulse: velocity += force / mass; break;
                default: velocity += force; break;
            }
        }
    }

    public struct SoftJointLimit { public float limit; }
    public struct SoftJointLimitSpring { public float spring, damper; }

    public class Joint : Component
    {
        public Rigidbody connectedBody;
        public Vector3 anchor, connectedAnchor;
        public bool autoConfigureConnectedAnchor = true;
    }

    public class ConfigurableJoint : Joint
    {
        public ConfigurableJointMotion xMotion, yMotion, zMotion, angularXMotion, angularYMotion, angularZMotion;
        public SoftJointLimitSpring linearLimitSpring, angularXLimitSpring, angularYZLimitSpring;
        public SoftJointLimit linearLimit, lowAngularXLimit, highAngularXLimit, angularYLimit, angularZLimit;
    }

    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);
        internal static readonly HashSet<(Collider, Collider)> ignored = new HashSet<(Collider, Collider)>();

        public static void IgnoreCollision(Collider a, Collider b, bool ignore = true)
        {
            if (ignore) { ignored.Add((a, b)); ignored.Add((b, a)); }
            else { ignored.Remove((a, b)); ignored.Remove((b, a)); }
        }

        public static bool GetIgnoreCollision(Collider a, Collider b) => ignored.Contains((a, b));

        public static bool Raycast(Ray ray, out RaycastHit hit) => Raycast(ray, out hit, float.PositiveInfinity);

        // Nächster BoxCollider eines aktiven Objekts, dessen Layer in der Maske liegt.
        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance, int layerMask = ~0,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            hit = default;
            float best = maxDistance;
            // Only BoxColliders are tested, so a CapsuleCollider is never hit; Unity's Raycast
            // tests every collider shape.
            foreach (var box in Object.FindObjectsOfType<BoxCollider>())
            {
                if (!box.enabled || (layerMask & (1 << box.gameObject.layer)) == 0) continue;
                if (box.isTrigger && queryTriggerInteraction == QueryTriggerInteraction.Ignore) continue;
                Transform t = box.transform;
                Vector3 s = t.lossyScale;
                Quaternion inv = Quaternion.Inverse(t.rotation);
                Vector3 o = inv * (ray.origin - t.position), d = inv * ray.direction;
                o = new Vector3(o.x / s.x, o.y / s.y, o.z / s.z) - box.center;
                d = new Vector3(d.x / s.x, d.y / s.y, d.z / s.z);
                // Because tMin starts at 0, a ray whose origin is inside a box hits it at distance
                // 0; Unity's Raycast ignores colliders that contain the ray origin.
                float tMin = 0f, tMax = float.PositiveInfinity;
                bool miss = false;
                for (int i = 0; i < 3 && !miss; i++)
                {
                    float oi = i == 0 ? o.x : i == 1 ? o.y : o.z, di = i == 0 ? d.x : i == 1 ? d.y : d.z;
                    float half = (i == 0 ? box.size.x : i == 1 ? box.size.y : box.size.z) / 2f;
                    if (Math.Abs(di) < 1e-9f) { miss = Math.Abs(oi) > half; continue; }
                    float t1 = (-half - oi) / di, t2 = (half - oi) / di;
                    tMin = Math.Max(tMin, Math.Min(t1, t2));
                    tMax = Math.Min(tMax, Math.Max(t1, t2));
                    miss = tMin > tMax;
                }
                if (miss) continue;
                Vector3 local = o + d * tMin + box.center;
                Vector3 point = t.TransformPoint(local);
                float dist = Vector3.Distance(ray.origin, point);
                if (dist <= best) { best = dist; hit = new RaycastHit { collider = box, point = point, distance = dist }; }
            }
            return hit.collider != null;
        }
    }
}
