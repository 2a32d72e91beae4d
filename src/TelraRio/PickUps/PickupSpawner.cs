using TelraRio.GlobalComponent;
using TelraRio.Network;
using UnityEngine;

namespace TelraRio.PickUps
{
    /// <summary>
    /// Places a pickup and, once it is taken, places a new one after RespawnTime seconds. Timer
    /// is the time left until then; a controlled spawner is also synced while it counts down.
    /// </summary>
    public class PickupSpawner : MonoBehaviour
    {
        public ushort StaticID;
        public bool Controlled;
        public float RespawnTime = 30f;
        public float Timer;
        public Pickup PickupPrefab;
        public Pickup InitedPickup;
        public PickupSpawnerStateProcessor StateProcessor;

        public float NormalizedTimerValue
        {
            get { return RespawnTime > 0 ? Timer / RespawnTime : 0; }
            set { Timer = value * RespawnTime; }
        }

        private void Awake()
        {
            if (!StateProcessor)
                StateProcessor = GetComponent<PickupSpawnerStateProcessor>();
        }

        public bool IsControlled()
        {
            return Controlled;
        }

        /// <summary>
        /// True while a new pickup is on its way.
        /// </summary>
        public bool ProceedSpawn()
        {
            return Timer > 0;
        }

        public bool NeedNetworkUpdate()
        {
            return Controlled && Timer > 0;
        }

        private PickupSpawnerState handledState;

        private void Update()
        {
            // A client follows each state of the server's spawner once: when the server's pickup is gone, so is its own.
            var state = StateProcessor ? StateProcessor.LastPickupSpawnerState : null;
            if (state != handledState)
            {
                handledState = state;
                if (InitedPickup && state.PickupSubType < 0 && !ClientManager.IsServer)
                    PoolManager.Instance.ReturnToPool(InitedPickup);
            }

            if (InitedPickup && !InitedPickup.gameObject.activeInHierarchy)
            {
                InitedPickup = null;
                Timer = RespawnTime;
            }

            if (InitedPickup || !PickupPrefab)
                return;

            Timer -= Time.deltaTime;
            if (Timer > 0)
                return;

            Timer = 0;
            InitedPickup = PoolManager.Instance.GetFromPool(PickupPrefab);
            InitedPickup.transform.position = transform.position;
        }
    }
}
