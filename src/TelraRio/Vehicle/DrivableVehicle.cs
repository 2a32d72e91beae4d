using TelraRio.Character.CharacterController;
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
            get { return CurrentDriver; }
        }

        private void Awake()
        {
            if (!MainRigidbody)
                MainRigidbody = GetComponent<Rigidbody>();
            if (!InitedWeaponController)
                InitedWeaponController = GetComponentInChildren<VehicleWeaponController>();
        }

        public VehicleStatus GetVehicleStatus()
        {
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
