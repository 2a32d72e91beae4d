using UnityEngine;

namespace TelraRio.Enemy
{
    public class BaseNPC : MonoBehaviour
    {
        /// <summary>
        /// Sent as an int in 3 bits over -1..4 for the Simple, Pedestrian and Smart states.
        /// Ragdoll is never sent that way, so it may lie outside the range.
        /// </summary>
        public enum NPCControllerType
        {
            None = -1,
            Simple,
            Smart,
            Pedestrian,
            DeadBody,
            Mannequin,
            Ragdoll
        }
    }
}
