using UnityEngine;

namespace TelraRio.GlobalComponent
{
    /// <summary>
    /// A static prop that becomes a physics body the first time it is hit.
    /// </summary>
    public class PseudoDynamicObject : MonoBehaviour
    {
        public ushort StaticId;
        public bool AlreadyDynamic;
        public Rigidbody OwnRigidbody;

        public void ReplaceOnDynamic(Vector3 force, Vector3 point)
        {
            if (AlreadyDynamic)
                return;

            AlreadyDynamic = true;
            if (!OwnRigidbody)
                OwnRigidbody = GetComponent<Rigidbody>();
            if (!OwnRigidbody)
                OwnRigidbody = gameObject.AddComponent<Rigidbody>();
            OwnRigidbody.isKinematic = false;
            OwnRigidbody.AddForce(force, ForceMode.Impulse);
        }
    }
}
