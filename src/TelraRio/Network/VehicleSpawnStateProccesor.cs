/*
 * Spawn-message processor for a DrivableVehicle. BaseGetEntity fills a spawn state with the id,
 * prefab name, material, dummy driver and driver id. BaseApplyEntity spawns a vehicle from a
 * received state unless CheckVehicleUsage accepts the current vehicle.
 */
using UnityEngine;
using TelraRio.Vehicle;

namespace TelraRio.Network
{
    public class VehicleSpawnStateProccesor : SpawnMessageProcessor<VehicleSpawnState>
    {
        private DrivableVehicle currentVehicle;

        public override void BaseApplyEntity(IEncodable entity)
        {
            base.BaseApplyEntity(entity);

            VehicleSpawnState vehicleSpawnState = entity as VehicleSpawnState;

            if (vehicleSpawnState == null)
                return;

            if (!VehiclesManager.Instance.CheckVehicleUsage(currentVehicle))
            {
                VehiclesManager.Instance.VehicleSpawn(vehicleSpawnState.VehicleType, vehicleSpawnState.VehicleMaterialIndex, vehicleSpawnState.Id,
                    vehicleSpawnState.DummyDriverIndex, vehicleSpawnState.DriverId);
            }
        }

        public override ushort GetId()
        {
            return VehiclesManager.Instance.GetVehicleId(currentVehicle);
        }

        public override IEncodable BaseGetEntity()
        {
            VehicleSpawnState vehicleSpawnState = base.BaseGetEntity() as VehicleSpawnState;

            vehicleSpawnState.Id = GetId();
            vehicleSpawnState.VehicleType = currentVehicle.VehicleSpecificPrefab.Name;
            vehicleSpawnState.VehicleMaterialIndex = currentVehicle.BodyMaterialIndex;
            // The dummy driver index is sent plus one so that 0 means none: index 0 goes out as 1,
            // and index 4 as 5.
            vehicleSpawnState.DummyDriverIndex = (ushort)(!currentVehicle.DummyDriver ? 0 : currentVehicle.DummyDriver.DummyDriverIndex + 1);

            // DriverId 0 likewise means the vehicle has no driver.
            vehicleSpawnState.DriverId = !currentVehicle.IsHaveDriver ? (ushort)0 : currentVehicle.CurrentDriver.GetEntityId();

            return vehicleSpawnState;
        }

        private void Awake()
        {
            // Cached in Awake, because GetId and BaseGetEntity both dereference it.
            currentVehicle = GetComponent<DrivableVehicle>();
        }
    }
}
