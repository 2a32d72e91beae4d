using UnityEngine;

namespace TelraRio.Enemy
{
    /// <summary>
    /// Lives on a ragdoll and tells whether it still lies or is getting up.
    /// </summary>
    public class WakeUper : MonoBehaviour
    {
        public RagdollState CurrentState;
    }
}
