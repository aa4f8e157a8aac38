// Stand-in for the game engine's physics: rigid bodies that move by their velocity on a flat world
// without gravity, box colliders whose overlaps send collision and trigger messages, wheel
// colliders that roll a body where they point, and raycasts. No solver: two bodies that touch
// only stop closing in on each other. Plain C#, written from the project's callers; the step
// itself runs from Engine.cs.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode
    {
        Force,
        Acceleration,
        VelocityChange
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public Vector3 angularVelocity;
        public float mass = 1;
        public Vector3 centerOfMass;
        public bool isKinematic;

        /// <summary>
        /// Changes velocity at once, unlike Unity, which applies forces during the next physics
        /// step and ignores them on kinematic bodies; here a kinematic body's velocity changes too,
        /// though Step does not move it.
        /// </summary>
        public void AddForce(Vector3 force, ForceMode mode)
        {
            float dt = Time.fixedDeltaTime;
            if (mode == ForceMode.Force)
                velocity += force * (dt / mass);
            else if (mode == ForceMode.Acceleration)
                velocity += force * dt;
            else
                velocity += force;
        }

        /// <summary>
        /// Moves the transform at once, unlike Unity, which moves the body during the next physics
        /// step.
        /// </summary>
        public void MovePosition(Vector3 position) { transform.position = position; }
        public void MoveRotation(Quaternion rotation) { transform.rotation = rotation; }
    }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;

        /// <summary>
        /// The rigidbody on this object or the nearest one above it.
        /// </summary>
        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    Rigidbody body = t.GetComponent<Rigidbody>();
                    if (body != null)
                        return body;
                }
                return null;
            }
        }

        /// <summary>
        /// Colliders other than boxes give a zero-size box at their position here, unlike Unity,
        /// whose bounds enclose the collider's shape.
        /// </summary>
        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        public override Bounds bounds
        {
            get { return new Bounds(center, size).Transformed(transform.position, transform.rotation, transform.lossyScale); }
        }
    }

    public struct WheelFrictionCurve
    {
        public float extremumSlip;
        public float asymptoteSlip;
    }

    public struct WheelHit
    {
        public Vector3 point;
        public float sidewaysSlip;
    }

    /// <summary>
    /// Always on the ground of the flat world, and rolling without slip.
    /// </summary>
    public class WheelCollider : Collider
    {
        public WheelFrictionCurve sidewaysFriction = new WheelFrictionCurve { extremumSlip = 1f, asymptoteSlip = 2f };

        public bool isGrounded { get { return true; } }

        /// <summary>
        /// hit.point is the wheel's own position and sidewaysSlip stays zero here, unlike Unity,
        /// which reports the contact on the ground and the measured slip.
        /// </summary>
        public bool GetGroundHit(out WheelHit hit)
        {
            hit = new WheelHit { point = transform.position };
            return true;
        }
    }

    public struct ContactPoint
    {
        public Vector3 point;
        public Collider otherCollider;
    }

    public class Collision
    {
        public ContactPoint[] contacts;
        public Vector3 relativeVelocity;
        public Collider collider;
        public Rigidbody rigidbody { get { return collider.attachedRigidbody; } }
        public GameObject gameObject { get { return collider.gameObject; } }
    }

    public static class Physics
    {
        private static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        /// <summary>
        /// The nearest enabled box collider of an active object that the ray enters.
        /// </summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo)
        {
            // Only box colliders are tested and layers are ignored here, unlike Unity, which tests
            // every collider type and by default skips the Ignore Raycast layer; the hit's normal
            // is never set.
            hitInfo = new RaycastHit();
            float nearest = float.MaxValue;
            foreach (BoxCollider box in Colliders())
            {
                float distance;
                if (Enters(ray, box, out distance) && distance < nearest)
                {
                    nearest = distance;
                    hitInfo = new RaycastHit { collider = box, distance = distance, point = ray.origin + ray.direction * distance };
                }
            }
            return hitInfo.collider != null;
        }

        private static IEnumerable<BoxCollider> Colliders()
        {
            foreach (GameObject go in Engine.objects.ToArray())
            {
                if (!go.activeInHierarchy)
                    continue;
                foreach (Component c in go.components)
                {
                    BoxCollider box = c as BoxCollider;
                    if (box != null && box.enabled && !box.destroyed)
                        yield return box;
                }
            }
        }

        private static bool Enters(Ray ray, BoxCollider box, out float distance)
        {
            distance = 0;
            Transform t = box.transform;
            Quaternion inverse = Quaternion.Inverse(t.rotation);
            Vector3 scale = t.lossyScale;
            Vector3 o = inverse * (ray.origin - t.position), d = inverse * ray.direction;
            Vector3 min = Vector3.Scale(box.center - box.size * 0.5f, scale), max = Vector3.Scale(box.center + box.size * 0.5f, scale);
            float near = float.MinValue, far = float.MaxValue;
            float[] os = { o.x, o.y, o.z }, ds = { d.x, d.y, d.z }, mins = { min.x, min.y, min.z }, maxs = { max.x, max.y, max.z };
            for (int i = 0; i < 3; i++)
            {
                float lo = Math.Min(mins[i], maxs[i]), hi = Math.Max(mins[i], maxs[i]);
                if (Math.Abs(ds[i]) < 1e-8f)
                {
                    if (os[i] < lo || os[i] > hi)
                        return false;
                    continue;
                }
                float t1 = (lo - os[i]) / ds[i], t2 = (hi - os[i]) / ds[i];
                near = Math.Max(near, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
            }
            distance = near;
            return near <= far && near > 0;
        }

        /// <summary>
        /// Moves the bodies by one fixed step, then sends the messages of the boxes that began,
        /// kept or stopped touching.
        /// </summary>
        internal static void Step(float dt)
        {
            List<BoxCollider> boxes = new List<BoxCollider>(Colliders());
            foreach (Rigidbody body in Bodies())
            {
                if (body.isKinematic)
                    continue;
                Roll(body, dt);
                body.transform.position += body.velocity * dt;
                Vector3 spin = body.angularVelocity * (dt * Mathf.Rad2Deg);
                if (spin.magnitude > 0)
                    body.transform.rotation = Quaternion.Euler(spin) * body.transform.rotation;
            }

            Dictionary<(Collider, Collider), Vector3> now = new Dictionary<(Collider, Collider), Vector3>();
            Rigidbody[] bodies = boxes.ConvertAll(box => box.attachedRigidbody).ToArray();
            Bounds[] extents = boxes.ConvertAll(box => box.bounds).ToArray();
            for (int i = 0; i < boxes.Count; i++)
            {
                Rigidbody a = bodies[i];
                for (int j = i + 1; j < boxes.Count; j++)
                {
                    Rigidbody b = bodies[j];
                    Vector3 normal;
                    if ((a == null && b == null) || a == b || Apart(extents[i], extents[j]) || !Overlap(boxes[i], boxes[j], out normal))
                        continue;
                    now[(boxes[i], boxes[j])] = normal;
                }
            }

            foreach ((Collider, Collider) pair in now.Keys)
            {
                bool trigger = pair.Item1.isTrigger || pair.Item2.isTrigger;
                bool began = !touching.Contains(pair);
                // Only OnTriggerEnter is sent here, unlike Unity, which also sends OnTriggerStay
                // while the pair keeps touching and OnTriggerExit when it parts.
                if (trigger && began)
                {
                    Engine.SendToBody(pair.Item1, "OnTriggerEnter", pair.Item2);
                    Engine.SendToBody(pair.Item2, "OnTriggerEnter", pair.Item1);
                }
                else if (!trigger)
                {
                    Contact(pair.Item1, pair.Item2, began ? "OnCollisionEnter" : "OnCollisionStay", now[pair]);
                }
            }
            foreach ((Collider, Collider) pair in touching)
            {
                if (!now.ContainsKey(pair) && !pair.Item1.isTrigger && !pair.Item2.isTrigger && pair.Item1 && pair.Item2)
                    Contact(pair.Item1, pair.Item2, "OnCollisionExit", Vector3.zero);
            }
            touching = new HashSet<(Collider, Collider)>(now.Keys);
        }

        private static IEnumerable<Rigidbody> Bodies()
        {
            foreach (GameObject go in Engine.objects.ToArray())
            {
                Rigidbody body = go.GetComponent<Rigidbody>();
                if (body != null && go.activeInHierarchy)
                    yield return body;
            }
        }

        /// <summary>
        /// Sideways acceleration the wheels' grip allows, in m/s².
        /// </summary>
        private const float WheelGrip = 10f;

        /// <summary>
        /// How fast rolling wheels slow their body down, in m/s².
        /// </summary>
        private const float RollingResistance = 0.5f;

        /// <summary>
        /// A body on wheel colliders goes where its wheels point: its sideways velocity is dropped
        /// and it turns by the steered wheels' angle over its wheelbase, no faster than the grip
        /// allows at its speed, while rolling slows it a little.
        /// </summary>
        private static void Roll(Rigidbody body, float dt)
        {
            Component[] wheels = body.GetComponentsInChildren(typeof(WheelCollider), false);
            if (wheels.Length == 0)
                return;
            Transform t = body.transform;
            float speed = Vector3.Dot(body.velocity, t.forward);
            speed -= Math.Sign(speed) * Math.Min(Math.Abs(speed), RollingResistance * dt);
            float minZ = float.MaxValue, maxZ = float.MinValue, steer = 0;
            int steered = 0;
            foreach (Component wheel in wheels)
            {
                Vector3 local = Quaternion.Inverse(t.rotation) * (wheel.transform.position - t.position);
                minZ = Math.Min(minZ, local.z);
                maxZ = Math.Max(maxZ, local.z);
                float yaw = (Quaternion.Inverse(t.rotation) * wheel.transform.rotation).eulerAngles.y;
                yaw = yaw > 180 ? yaw - 360 : yaw;
                if (Math.Abs(yaw) > 0.01f)
                {
                    steer += yaw;
                    steered++;
                }
            }
            float wheelbase = maxZ - minZ;
            if (steered > 0 && wheelbase > 0.01f)
            {
                float rate = speed * (float)Math.Tan(steer / steered * Mathf.Deg2Rad) / wheelbase;
                float limit = WheelGrip / Math.Max(Math.Abs(speed), 0.1f);
                float turn = Mathf.Clamp(rate, -limit, limit) * dt * Mathf.Rad2Deg;
                t.rotation = Quaternion.Euler(0, turn, 0) * t.rotation;
            }
            body.velocity = t.forward * speed + Vector3.up * body.velocity.y;
        }

        /// <summary>
        /// Sends the collision message to both sides; two moving bodies that close in on each
        /// other then share their speed along the line between them, as in a crash that
        /// doesn't bounce.
        /// </summary>
        private static void Contact(Collider a, Collider b, string message, Vector3 normal)
        {
            Rigidbody ra = a.attachedRigidbody, rb = b.attachedRigidbody;
            Vector3 va = ra != null ? ra.velocity : Vector3.zero;
            Vector3 vb = rb != null ? rb.velocity : Vector3.zero;
            // The single contact point is the midpoint of the two bounds centers, unlike Unity,
            // whose contact points lie on the touching surfaces.
            Vector3 point = (a.bounds.center + b.bounds.center) * 0.5f;
            Collision hitA = Hit(b, point, va - vb), hitB = Hit(a, point, vb - va);

            normal.y = 0;
            normal = normal.normalized;
            float closing = Vector3.Dot(va - vb, normal);
            if (ra != null && rb != null && !ra.isKinematic && !rb.isKinematic && closing < 0)
            {
                float impulse = -closing / (1 / ra.mass + 1 / rb.mass);
                ra.velocity += normal * (impulse / ra.mass);
                rb.velocity -= normal * (impulse / rb.mass);
            }
            Engine.SendToBody(a, message, hitA);
            Engine.SendToBody(b, message, hitB);
        }

        private static Collision Hit(Collider other, Vector3 point, Vector3 relativeVelocity)
        {
            ContactPoint contact = new ContactPoint { point = point, otherCollider = other };
            return new Collision { contacts = new[] { contact }, relativeVelocity = relativeVelocity, collider = other };
        }

        private static bool Apart(Bounds a, Bounds b)
        {
            return Math.Abs(a.center.x - b.center.x) > (a.size.x + b.size.x) / 2 ||
                   Math.Abs(a.center.y - b.center.y) > (a.size.y + b.size.y) / 2 ||
                   Math.Abs(a.center.z - b.center.z) > (a.size.z + b.size.z) / 2;
        }

        /// <summary>
        /// Separating axis test of two turned boxes; the normal is the axis along which they
        /// overlap least, pointing from b to a.
        /// </summary>
        private static bool Overlap(BoxCollider a, BoxCollider b, out Vector3 normal)
        {
            normal = Vector3.zero;
            Vector3[] axesA = Axes(a), axesB = Axes(b);
            Vector3 ca = a.transform.TransformPoint(a.center), cb = b.transform.TransformPoint(b.center);
            List<Vector3> tests = new List<Vector3>(axesA);
            tests.AddRange(axesB);
            foreach (Vector3 u in axesA)
                foreach (Vector3 v in axesB)
                    tests.Add(Vector3.Cross(u, v));
            float least = float.MaxValue;
            foreach (Vector3 axis in tests)
            {
                if (axis.magnitude < 1e-6f)
                    continue;
                Vector3 l = axis.normalized;
                float reach = 0;
                foreach (Vector3 u in axesA)
                    reach += Math.Abs(Vector3.Dot(u, l));
                foreach (Vector3 v in axesB)
                    reach += Math.Abs(Vector3.Dot(v, l));
                float apart = Vector3.Dot(ca - cb, l);
                if (Math.Abs(apart) > reach)
                    return false;
                if (reach - Math.Abs(apart) < least)
                {
                    least = reach - Math.Abs(apart);
                    normal = apart < 0 ? -l : l;
                }
            }
            return true;
        }

        /// <summary>
        /// The box's three half-extent vectors in the world.
        /// </summary>
        private static Vector3[] Axes(BoxCollider box)
        {
            Transform t = box.transform;
            Vector3 e = Vector3.Scale(box.size * 0.5f, t.lossyScale);
            return new[] { t.rotation * new Vector3(e.x, 0, 0), t.rotation * new Vector3(0, e.y, 0), t.rotation * new Vector3(0, 0, e.z) };
        }

        internal static void Clear()
        {
            touching.Clear();
        }
    }
}
