// A stand-in for the Unity engine (no engine on these machines): cameras with a real perspective or
// orthographic projection, colliders of primitives and ray casts against them.
using System;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public bool allowHDR { get; set; }
        public bool allowMSAA { get; set; }

        /// <summary>The first enabled camera on an active object tagged "MainCamera".</summary>
        public static Camera main
        {
            get
            {
                foreach (Behaviour behaviour in EngineLoop.Behaviours)
                {
                    if (behaviour is Camera camera && !camera.Destroyed && camera.enabled && camera.gameObject.activeInHierarchy && camera.gameObject.tag == "MainCamera")
                    {
                        return camera;
                    }
                }
                return null;
            }
        }

        private static float Aspect => Screen.width / (float)Screen.height;
        private float HalfHeightAtUnitDepth => MathF.Tan(fieldOfView * Mathf.Deg2Rad * 0.5f);

        /// <summary>The ray from the near plane through a screen pixel (origin bottom left).</summary>
        public Ray ScreenPointToRay(Vector3 pos)
        {
            float nx = pos.x / Screen.width * 2f - 1f;
            float ny = pos.y / Screen.height * 2f - 1f;
            Quaternion rotation = transform.rotation;
            Vector3 forward = Quaternion.Rotate(rotation, Vector3.forward);
            Vector3 right = Quaternion.Rotate(rotation, Vector3.right);
            Vector3 up = Quaternion.Rotate(rotation, Vector3.up);
            if (orthographic)
            {
                Vector3 origin = transform.position + right * (nx * orthographicSize * Aspect) + up * (ny * orthographicSize);
                return new Ray(origin + forward * nearClipPlane, forward);
            }

            float half = HalfHeightAtUnitDepth;
            Vector3 direction = forward + right * (nx * half * Aspect) + up * (ny * half);
            return new Ray(transform.position + direction * nearClipPlane, direction);
        }
    }

    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public struct RaycastHit
    {
        /// <summary>
        /// Only the point and the collider are kept. Unity's RaycastHit also reports distance,
        /// normal, transform and more, and this stub cannot give them.
        /// </summary>
        internal RaycastHit(Vector3 point, Collider collider) { this.point = point; this.collider = collider; }

        public Vector3 point { get; }
        public Collider collider { get; }
    }

    public abstract class Collider : Component
    {
        public bool isTrigger { get; set; }

        /// <summary>Distance along the ray to where it enters the collider; a ray starting inside does not hit.</summary>
        internal abstract bool Hit(Ray ray, out float distance);

        /// <summary>Tests a box given in the object's local space, taking the full transform into account.</summary>
        protected bool HitLocalBox(Ray ray, Vector3 center, Vector3 size, out float distance)
        {
            Vector3 origin = transform.InverseTransformPoint(ray.origin);
            Vector3 direction = transform.InverseTransformPoint(ray.origin + ray.direction) - origin;
            Vector3 low = center - size * 0.5f, high = center + size * 0.5f;
            float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
            float[] o = { origin.x, origin.y, origin.z }, d = { direction.x, direction.y, direction.z };
            float[] lo = { low.x, low.y, low.z }, hi = { high.x, high.y, high.z };
            for (int axis = 0; axis < 3; axis++)
            {
                if (MathF.Abs(d[axis]) < 1e-9f)
                {
                    if (o[axis] < lo[axis] || o[axis] > hi[axis]) { distance = 0f; return false; }
                    continue;
                }
                float t1 = (lo[axis] - o[axis]) / d[axis], t2 = (hi[axis] - o[axis]) / d[axis];
                enter = MathF.Max(enter, MathF.Min(t1, t2));
                exit = MathF.Min(exit, MathF.Max(t1, t2));
            }
            distance = enter;
            return enter >= 0f && enter <= exit;
        }
    }

    public sealed class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        internal override bool Hit(Ray ray, out float distance) => HitLocalBox(ray, center, size, out distance);
    }

    public sealed class SphereCollider : Collider
    {
        /// <summary>
        /// The radius is internal and there is no center, so the sphere always sits on the object's
        /// position. Unity's SphereCollider has public radius and center properties.
        /// </summary>
        internal float Radius = 0.5f;

        internal override bool Hit(Ray ray, out float distance)
        {
            Vector3 scale = transform.LossyScale;
            float radius = Radius * MathF.Max(MathF.Abs(scale.x), MathF.Max(MathF.Abs(scale.y), MathF.Abs(scale.z)));
            Vector3 toCenter = transform.position - ray.origin;
            float along = Vector3.Dot(toCenter, ray.direction);
            float offAxisSqr = toCenter.sqrMagnitude - along * along;
            distance = along - MathF.Sqrt(MathF.Max(0f, radius * radius - offAxisSqr));
            return offAxisSqr <= radius * radius && toCenter.sqrMagnitude > radius * radius && along > 0f;
        }
    }

    /// <summary>Cast against as its bounding box (upright, radius 0.5, height 2).</summary>
    public sealed class CapsuleCollider : Collider
    {
        /// <summary>
        /// Radius, height and direction are fixed here and nothing can set them. Unity's
        /// CapsuleCollider exposes all three as properties.
        /// </summary>
        internal override bool Hit(Ray ray, out float distance) => HitLocalBox(ray, Vector3.zero, new Vector3(1f, 2f, 1f), out distance);
    }

    /// <summary>Cast against the bounds of its mesh.</summary>
    public sealed class MeshCollider : Collider
    {
        /// <summary>
        /// The mesh is internal here, unlike Unity's public MeshCollider.sharedMesh. While it is
        /// null, this collider never reports a hit.
        /// </summary>
        internal Mesh sharedMesh;

        internal override bool Hit(Ray ray, out float distance)
        {
            distance = 0f;
            return sharedMesh != null && HitLocalBox(ray, sharedMesh.LocalBounds.center, sharedMesh.LocalBounds.size, out distance);
        }
    }

    public static class Physics
    {
        /// <summary>
        /// The nearest collider on an active object within maxDistance. Every object sits on the
        /// default layer (bit 0 of the mask); triggers count unless asked to be ignored.
        /// </summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            hitInfo = default;
            if ((layerMask & 1) == 0) return false;
            bool found = false;
            float nearest = maxDistance;
            foreach (GameObject go in EngineLoop.Objects)
            {
                if (!go.activeInHierarchy) continue;
                foreach (Component component in go.Components)
                {
                    if (component is Collider collider && !collider.Destroyed
                        && !(collider.isTrigger && queryTriggerInteraction == QueryTriggerInteraction.Ignore)
                        && collider.Hit(ray, out float distance) && distance <= nearest)
                    {
                        nearest = distance;
                        hitInfo = new RaycastHit(ray.GetPoint(distance), collider);
                        found = true;
                    }
                }
            }
            return found;
        }
    }
}
