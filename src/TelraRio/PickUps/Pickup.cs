using UnityEngine;

namespace TelraRio.PickUps
{
    /// <summary>
    /// An item lying in the world, of a type and a type-specific subtype.
    /// </summary>
    public class Pickup : MonoBehaviour
    {
        public PickupType Type;
        public int SubType;

        public PickupType GetPickupType()
        {
            return Type;
        }

        public int GetPickupSubType()
        {
            return SubType;
        }
    }
}
