using TelraRio.PickUps;
using UnityEngine;

namespace TelraRio.GlobalComponent
{
    public class PickUpManager : MonoBehaviour
    {
        private static PickUpManager instance;

        public static PickUpManager Instance
        {
            get
            {
                if (!instance)
                    instance = FindObjectOfType<PickUpManager>();
                return instance;
            }
        }

        private void Awake()
        {
            instance = this;
        }

        /// <summary>
        /// The loaded spawner with this static id, or null.
        /// </summary>
        public PickupSpawner GetPickupSpawnerByID(ushort id)
        {
            foreach (var spawner in FindObjectsOfType<PickupSpawner>())
            {
                if (spawner.StaticID == id)
                    return spawner;
            }
            return null;
        }
    }
}
