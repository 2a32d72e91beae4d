/*
 * Scene component of a drivable vehicle: it holds the driver, rigidbody, weapon controller and
 * door references, fills unset references from its own hierarchy on Awake, and on Start registers
 * itself or goes back to the pool as the network role requires.
 */
using TelraRio.Character.CharacterController;
using TelraRio.GlobalComponent;
using TelraRio.Network;
using UnityEngine;

namespace TelraRio.Vehicle
{
    public class DrivableVehicle : MonoBehaviour
    {
        public VehicleSpecificPrefab VehicleSpecificPrefab = new VehicleSpecificPrefab();
        public int BodyMaterialIndex;
        public HitEntity CurrentDriver;
        public DummyDriverVehicle DummyDriver;
        public Rigidbody MainRigidbody;
        public VehicleWeaponController InitedWeaponController;
        public bool OnGround = true;
        public GameObject LeftDoor;

        private VehicleStatus vehicleStatus;

        public bool IsHaveDriver
        {
            // Unity's bool conversion makes a destroyed driver count as no driver.
            get { return CurrentDriver; }
        }

        private void Awake()
        {
            if (!MainRigidbody)
                MainRigidbody = GetComponent<Rigidbody>();
            if (!InitedWeaponController)
                InitedWeaponController = GetComponentInChildren<VehicleWeaponController>();
        }

        /// <summary>
        /// A vehicle the location put there gets its id on the server; a client shows only the
        /// vehicles the server announces.
        /// </summary>
        private void Start()
        {
            // Offline there is nothing to register, and a vehicle that already has an id is left
            // alone, so it is never registered twice.
            if (!ClientManager.IsNetworkActiv || VehiclesManager.Instance.CheckVehicleUsage(this))
                return;

            if (ClientManager.IsServer)
                VehiclesManager.Instance.RegisterVehicle(this, IdManager.GetId());
            else
                PoolManager.Instance.ReturnToPool(this);
        }

        public VehicleStatus GetVehicleStatus()
        {
            // Looked up once and cached; null if the hierarchy has none.
            if (!vehicleStatus)
                vehicleStatus = GetComponentInChildren<VehicleStatus>();
            return vehicleStatus;
        }

        public void OpenVehicleDoor(VehicleDoor door, bool open)
        {
            if (LeftDoor)
                LeftDoor.SetActive(open);
        }
    }
}
