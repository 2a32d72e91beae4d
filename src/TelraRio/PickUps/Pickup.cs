using TelraRio.Character.CharacterController;
using TelraRio.GlobalComponent;
using UnityEngine;

namespace TelraRio.PickUps
{
    /// <summary>
    /// An item lying in the world, of a type and a type-specific subtype. The local player takes
    /// it by coming within Radius; the server hears of it from that player's client.
    /// </summary>
    public class Pickup : MonoBehaviour
    {
        public PickupType Type;
        public int SubType;
        public float Radius = 1.5f;

        public PickupType GetPickupType()
        {
            return Type;
        }

        public int GetPickupSubType()
        {
            return SubType;
        }

        private void Update()
        {
            var player = PlayerInteractionsManager.LocalPlayer;
            if (!player || player.IsDead || Vector3.Distance(player.transform.position, transform.position) > Radius)
                return;

            PickUpManager.Instance.TakePickup(this, player);
        }
    }
}
