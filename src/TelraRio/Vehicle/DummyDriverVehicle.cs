using TelraRio.Enemy;
using UnityEngine;

namespace TelraRio.Vehicle
{
    /// <summary>
    /// An NPC seated in a vehicle as its driver.
    /// </summary>
    public class DummyDriverVehicle : MonoBehaviour
    {
        public int DummyDriverIndex;

        /// <summary>
        /// Puts the seated NPCs out on the left of the vehicle, or at exitPoint when given.
        /// </summary>
        public void InitOutOfVehicle(bool animated, Transform exitPoint, bool force)
        {
            foreach (var npc in GetComponentsInChildren<HumanoidNPC>(true))
            {
                npc.transform.SetParent(null);
                npc.transform.position = exitPoint ? exitPoint.position : transform.position - transform.right * 2f;
                npc.gameObject.SetActive(true);
            }
        }
    }
}
