// Stand-in of the Unity engine (not the engine): colliders, the physics queries and trigger messages. There is no
// physics world and no simulation (no rigidbodies, forces or collision response); the queries and the trigger contacts
// test the world-space bounds (axis-aligned boxes) of the enabled colliders on active objects.
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public enum QueryTriggerInteraction
    {
        UseGlobal = 0,
        Collide = 2
    }

    /// <summary>Base of the colliders.</summary>
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;

        /// <summary>A trigger takes no part in collisions; its contacts send OnTriggerEnter and OnTriggerExit.</summary>
        public bool isTrigger { get; set; }

        /// <summary>World-space axis-aligned box around the collider.</summary>
        public virtual Bounds bounds
        {
            get { return new Bounds(transform.position, Vector3.zero); }
        }
    }

    /// <summary>A box collider: a box of the given size around center, both in the object's local space.</summary>
    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public Vector3 size { get; set; } = Vector3.one;

        /// <summary>The box's eight corners taken to world space, and the axis-aligned box around them.</summary>
        public override Bounds bounds
        {
            get
            {
                Vector3 half = size * 0.5f;
                Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
                Vector3 max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
                for (int i = 0; i < 8; i++)
                {
                    Vector3 local = center + new Vector3(
                        (i & 1) == 0 ? -half.x : half.x,
                        (i & 2) == 0 ? -half.y : half.y,
                        (i & 4) == 0 ? -half.z : half.z);
                    Vector3 corner = transform.TransformPoint(local);
                    min = Vector3.Min(min, corner);
                    max = Vector3.Max(max, corner);
                }
                return new Bounds((min + max) * 0.5f, max - min);
            }
        }
    }

    /// <summary>A contact between two colliders, as passed to OnCollisionEnter/Exit.</summary>
    public class Collision
    {
        /// <summary>The other collider of the contact.</summary>
        public Collider collider { get; internal set; }
    }

    /// <summary>One hit of a ray query.</summary>
    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
    }

    public static class Physics
    {
        /// <summary>Every layer except "Ignore Raycast" (layer 2).</summary>
        public const int DefaultRaycastLayers = ~(1 << 2);

        /// <summary>Every layer.</summary>
        public const int AllLayers = ~0;

        /// <summary>All colliders the ray goes through, on the default raycast layers, in no set order.</summary>
        public static RaycastHit[] RaycastAll(Ray ray)
        {
            return RaycastAll(ray, float.PositiveInfinity, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal);
        }

        /// <summary>
        /// All colliders on layerMask's layers that the ray meets within maxDistance of its origin, in no set
        /// order. Triggers are hit with either queryTriggerInteraction (UseGlobal hits them by default).
        /// </summary>
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            var hits = new List<RaycastHit>();
            foreach (Collider collider in LiveColliders(layerMask))
            {
                float distance;
                if (RayHitsBox(ray, collider.bounds, out distance) && distance <= maxDistance)
                {
                    hits.Add(new RaycastHit { collider = collider });
                }
            }
            return hits.ToArray();
        }

        /// <summary>All colliders whose bounds overlap the box of the given centre and half size (axis-aligned).</summary>
        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents)
        {
            var box = new Bounds(center, halfExtents * 2f);
            var found = new List<Collider>();
            foreach (Collider collider in LiveColliders(AllLayers))
            {
                if (collider.bounds.Intersects(box))
                {
                    found.Add(collider);
                }
            }
            return found.ToArray();
        }

        // The pairs of colliders, at least one a trigger, whose bounds overlapped at the last contact pass.
        private static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        /// <summary>
        /// The frame's contact pass: OnTriggerEnter goes to the scripts on both objects of each pair of colliders (on
        /// two objects, at least one a trigger) whose bounds start to overlap, each with the other's collider, and
        /// OnTriggerExit to those still live of each pair that stops overlapping or loses a side (disabled, inactive or
        /// destroyed).
        /// </summary>
        internal static void SendTriggerMessages()
        {
            List<Collider> colliders = LiveColliders(AllLayers);
            var bounds = colliders.ConvertAll(collider => collider.bounds);
            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < colliders.Count; i++)
            {
                if (!colliders[i].isTrigger)
                {
                    continue;
                }
                // A pair of two triggers is met from both sides; the ordered pair makes it one entry.
                for (int j = 0; j < colliders.Count; j++)
                {
                    if (colliders[i].gameObject != colliders[j].gameObject && bounds[i].Intersects(bounds[j]))
                    {
                        now.Add(colliders[i].GetHashCode() < colliders[j].GetHashCode() ? (colliders[i], colliders[j]) : (colliders[j], colliders[i]));
                    }
                }
            }
            HashSet<(Collider, Collider)> before = touching;
            touching = now;
            foreach ((Collider a, Collider b) in before)
            {
                if (!now.Contains((a, b)))
                {
                    SendContact(a, b, "OnTriggerExit");
                    SendContact(b, a, "OnTriggerExit");
                }
            }
            foreach ((Collider a, Collider b) in now)
            {
                if (!before.Contains((a, b)))
                {
                    SendContact(a, b, "OnTriggerEnter");
                    SendContact(b, a, "OnTriggerEnter");
                }
            }
        }

        /// <summary>Forgets the contacts, as a new run starts.</summary>
        internal static void ClearContacts()
        {
            touching.Clear();
        }

        // Sends the contact message to the scripts on the collider's object, unless it has been destroyed.
        private static void SendContact(Collider to, Collider other, string message)
        {
            if (to)
            {
                Engine.SendContactMessage(to.gameObject, message, other);
            }
        }

        // The enabled colliders of the scene's active objects on the mask's layers.
        private static List<Collider> LiveColliders(int layerMask)
        {
            var colliders = new List<Collider>();
            foreach (GameObject go in Engine.SceneGameObjects)
            {
                if (go == null || !go.activeInHierarchy || (layerMask & (1 << go.layer)) == 0)
                {
                    continue;
                }
                foreach (Collider collider in go.GetComponents<Collider>())
                {
                    if (collider.enabled)
                    {
                        colliders.Add(collider);
                    }
                }
            }
            return colliders;
        }

        // Slab test: whether the ray meets the box, and the distance along the ray where it enters it (0 when the
        // origin is inside).
        private static bool RayHitsBox(Ray ray, Bounds box, out float distance)
        {
            float enter = 0f;
            float exit = float.PositiveInfinity;
            for (int axis = 0; axis < 3; axis++)
            {
                float origin = ray.origin[axis];
                float direction = ray.direction[axis];
                float min = box.min[axis];
                float max = box.max[axis];
                if (direction == 0f)
                {
                    if (origin < min || origin > max)
                    {
                        distance = 0f;
                        return false;
                    }
                    continue;
                }
                float t1 = (min - origin) / direction;
                float t2 = (max - origin) / direction;
                enter = Mathf.Max(enter, Mathf.Min(t1, t2));
                exit = Mathf.Min(exit, Mathf.Max(t1, t2));
            }
            distance = enter;
            return enter <= exit;
        }
    }
}
