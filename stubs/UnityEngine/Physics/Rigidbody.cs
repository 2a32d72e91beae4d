// Stand-in for UnityEngine.Rigidbody: keeps velocities and moves its transform each FixedUpdate step (no collisions);
// its settings are copied with the object, as Unity serializes them.
namespace UnityEngine
{
    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }

        // Radians per second about the world axes.
        public Vector3 angularVelocity { get; set; }

        [field: SerializeField]
        public bool isKinematic { get; set; }

        [field: SerializeField]
        public bool useGravity { get; set; } = true;

        [field: SerializeField]
        public float mass { get; set; } = 1f;

        [field: SerializeField]
        public float drag { get; set; }

        public Vector3 position
        {
            get { return transform.position; }
            set { transform.position = value; }
        }

        public Quaternion rotation
        {
            get { return transform.rotation; }
            set { transform.rotation = value; }
        }

        public void MovePosition(Vector3 position)
        {
            transform.position = position;
        }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            velocity += Change(force, mode);
        }

        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            angularVelocity += Change(torque, mode);
        }

        // A force acts over one physics step on the body's mass (the inertia tensor is taken as the mass).
        private Vector3 Change(Vector3 amount, ForceMode mode)
        {
            if (isKinematic)
            {
                return Vector3.zero;
            }
            if (mode == ForceMode.Impulse)
            {
                return amount / mass;
            }
            return mode == ForceMode.VelocityChange ? amount : amount * (Time.fixedDeltaTime / mass);
        }

        // Called once per FixedUpdate step by the frame loop.
        internal static void SimulateAll(float dt)
        {
            foreach (var body in FindObjectsOfType<Rigidbody>())
            {
                if (body.isKinematic)
                {
                    continue;
                }
                if (body.useGravity)
                {
                    body.velocity += Physics.gravity * dt;
                }
                if (body.drag > 0f)
                {
                    body.velocity *= Mathf.Clamp01(1f - body.drag * dt);
                }
                Transform t = body.transform;
                t.position += body.velocity * dt;
                float angle = body.angularVelocity.magnitude * dt * Mathf.Rad2Deg;
                if (angle > 0f)
                {
                    t.rotation = Quaternion.AngleAxis(angle, body.angularVelocity) * t.rotation;
                }
            }
        }
    }

    public enum ForceMode
    {
        Force = 0,
        Impulse = 1,
        VelocityChange = 2
    }
}
