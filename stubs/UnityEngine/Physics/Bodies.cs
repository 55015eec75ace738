// Stand-in for Unity's moving bodies: Rigidbody (moved by the physics step) and CharacterController (moved by Move).
using System;
using System.Linq;

namespace UnityEngine
{
    public class Rigidbody : Component
    {
        /// <summary>Force and acceleration added since the last step, applied over that step.</summary>
        [NonSerialized] internal Vector3 pendingAcceleration;

        public Vector3 velocity { get; set; }

        public float mass { get; set; } = 1f;

        public bool isKinematic { get; set; }

        public bool useGravity { get; set; } = true;

        public void AddForce(Vector3 force) => AddForce(force, ForceMode.Force);

        public void AddForce(Vector3 force, ForceMode mode)
        {
            if (isKinematic)
                return;
            var m = Mathf.Max(mass, 1e-7f);
            switch (mode)
            {
                case ForceMode.Force:
                    pendingAcceleration += force / m;
                    break;
                case ForceMode.Acceleration:
                    pendingAcceleration += force;
                    break;
                case ForceMode.Impulse:
                    velocity += force / m;
                    break;
                default:
                    velocity += force;
                    break;
            }
        }
    }

    public class CharacterController : Collider
    {
        private const float STEP_OFFSET = 0.3f;
        private const float SKIN = 0.01f;

        public Vector3 center { get; set; }

        public float radius { get; set; } = 0.5f;

        public float height { get; set; } = 2f;

        [field: NonSerialized] public Vector3 velocity { get; private set; }

        [field: NonSerialized] public bool isGrounded { get; private set; }

        internal override PhysicsShape WorldShape() => Capsule(center, radius, height);

        /// <summary>
        /// Moves by the motion, then resolves against the solid colliders of other objects: stands on what is under it
        /// (when it came from above, or the rise is no more than a step), stops under what it hit from below, and is
        /// pushed out sideways from anything else.
        /// </summary>
        public CollisionFlags Move(Vector3 motion)
        {
            if (!IsLive)
                return CollisionFlags.None;
            var start = transform.position;
            transform.position = start + motion;
            var flags = CollisionFlags.None;
            var grounded = false;
            var obstacles = Physics.Colliders().Where(c => !c.isTrigger && !Physics.Related(c.transform, transform)).ToList();
            for (var pass = 0; pass < 2; pass++)
            {
                foreach (var other in obstacles)
                {
                    var me = WorldShape();
                    var it = other.WorldShape();
                    var reach = me.radius + it.radius;
                    var offset = me.center - it.center;
                    var gapX = Mathf.Max(0f, Mathf.Abs(offset.x) - it.extents.x);
                    var gapZ = Mathf.Max(0f, Mathf.Abs(offset.z) - it.extents.z);
                    var across = Mathf.Sqrt(gapX * gapX + gapZ * gapZ);
                    if (across >= reach)
                        continue;
                    // Over this point the other's surface holds my lower sphere's centre at floor, my upper one's at ceiling.
                    var lift = Mathf.Sqrt(reach * reach - across * across);
                    var floor = it.center.y + it.extents.y + lift;
                    var ceiling = it.center.y - it.extents.y - lift;
                    var low = me.center.y - me.extents.y;
                    var high = me.center.y + me.extents.y;
                    if (low >= floor)
                    {
                        if (low - floor <= SKIN && motion.y <= 0f)
                            grounded = true;
                        continue;
                    }
                    if (high <= ceiling)
                        continue;
                    var rise = floor - low;
                    if (low - motion.y >= floor - SKIN || rise <= STEP_OFFSET && (isGrounded || motion.y <= 0f))
                    {
                        transform.position += new Vector3(0f, rise, 0f);
                        flags |= CollisionFlags.Below;
                        grounded = true;
                    }
                    else if (high - motion.y <= ceiling + SKIN)
                    {
                        transform.position -= new Vector3(0f, high - ceiling, 0f);
                        flags |= CollisionFlags.Above;
                    }
                    else
                    {
                        transform.position += SidePush(offset, it.extents, gapX, gapZ, across, reach);
                        flags |= CollisionFlags.Sides;
                    }
                }
            }
            isGrounded = grounded;
            velocity = Time.deltaTime > 0f ? (transform.position - start) / Time.deltaTime : Vector3.zero;
            return flags;
        }

        // Out of the other horizontally: away from its core when the axis is beside it, else along the shallowest axis.
        private static Vector3 SidePush(Vector3 offset, Vector3 extents, float gapX, float gapZ, float across, float reach)
        {
            if (across > 1e-5f)
                return new Vector3(Mathf.Sign(offset.x) * gapX, 0f, Mathf.Sign(offset.z) * gapZ) / across * (reach - across);
            var depthX = extents.x + reach - Mathf.Abs(offset.x);
            var depthZ = extents.z + reach - Mathf.Abs(offset.z);
            return depthX <= depthZ ? new Vector3(Mathf.Sign(offset.x) * depthX, 0f, 0f) : new Vector3(0f, 0f, Mathf.Sign(offset.z) * depthZ);
        }
    }
}
