/*
 * Switches a player between forms by binding or unbinding a vehicle. ServerTransformation makes
 * the vehicle and ClientTransformation looks up the one with the given id; both call Bind, then
 * return the previous vehicle to the pool, then call onDone. Bind keeps the driver links,
 * InitedVehicle, CurrentTransformerStatus and the player's vehicle status consistent, and
 * LateUpdate keeps the avatar at its vehicle.
 */
using System;
using TelraRio.Character.CharacterController;
using TelraRio.GlobalComponent;
using TelraRio.Network;
using UnityEngine;

namespace TelraRio.Vehicle
{
    /// <summary>
    /// Turns a player between its robot form and its vehicle form. The server takes the vehicle
    /// from the pool and gives it an id; clients bind the vehicle the server announced.
    /// Transformations finish at once, so TransformationInProgress stays false.
    /// </summary>
    public class Transformer : MonoBehaviour
    {
        public DrivableVehicle VehiclePrefab;
        public DrivableVehicle InitedVehicle;
        public TransformerStatus CurrentTransformerStatus;
        public bool TransformationInProgress;

        public ushort GetVehicleId()
        {
            // 0 when there is no vehicle, the same value VehiclesManager gives an unregistered
            // one.
            return InitedVehicle ? VehiclesManager.Instance.GetVehicleId(InitedVehicle) : (ushort)0;
        }

        public void ServerTransformation(TransformerStatus target, Action onDone)
        {
            // Already in the target form: nothing happens and onDone is not called.
            if (target == CurrentTransformerStatus)
                return;

            var oldVehicle = InitedVehicle;
            DrivableVehicle vehicle = null;
            if (target == TransformerStatus.Vehicle)
            {
                vehicle = PoolManager.Instance.GetFromPool(VehiclePrefab);
                vehicle.transform.position = transform.position;
                vehicle.transform.rotation = transform.rotation;
                // Registering gives the vehicle a fresh id and reinitialises its status.
                VehiclesManager.Instance.RegisterVehicle(vehicle, IdManager.GetId());
            }

            Bind(target, vehicle);
            // The old vehicle is returned only after Bind has cleared its driver; the
            // before-return callback set in RegisterVehicle then drops its ids.
            if (oldVehicle)
                PoolManager.Instance.ReturnToPool(oldVehicle);
            if (onDone != null)
                onDone();
        }

        public void ClientTransformation(TransformerStatus target, Action onDone, ushort vehicleId)
        {
            if (target == CurrentTransformerStatus)
                return;

            var vehicle = target == TransformerStatus.Vehicle ? VehiclesManager.Instance.GetVehicleById(vehicleId) : null;
            // A vehicle not yet spawned here ends the call without any change or onDone.
            if (target == TransformerStatus.Vehicle && !vehicle)
                return;

            var oldVehicle = InitedVehicle;
            Bind(target, vehicle);
            // As on the server, the vehicle form leaves with the transformation back.
            if (oldVehicle)
                PoolManager.Instance.ReturnToPool(oldVehicle);
            if (onDone != null)
                onDone();
        }

        private void Bind(TransformerStatus target, DrivableVehicle vehicle)
        {
            var player = GetComponent<Player>();
            // The old vehicle is released before the new one is seated, and InitedVehicle is
            // updated only afterwards, because the release reads it.
            SetDriver(InitedVehicle, null);
            SetDriver(vehicle, player);
            var clientProcessor = vehicle ? vehicle.GetComponentInChildren<VehicleClientStateProcessor>() : null;
            if (clientProcessor)
                clientProcessor.DefferedInit();
            InitedVehicle = vehicle;
            CurrentTransformerStatus = target;
            // A null vehicle, as for the Robot and Character forms, marks the player out of the
            // vehicle.
            player.InteractVehicleStatus = vehicle ? PlayerInteractVehicleStatus.InVehicle : PlayerInteractVehicleStatus.OutVehicle;
        }

        private static void SetDriver(DrivableVehicle vehicle, Player driver)
        {
            if (!vehicle)
                return;

            vehicle.CurrentDriver = driver;
            var seat = vehicle.GetComponentInChildren<DriverVehicleStatus>();
            if (seat)
                seat.RerouteEntity = driver;
        }

        private void LateUpdate()
        {
            // The avatar rides along inside its vehicle.
            if (InitedVehicle)
                transform.position = InitedVehicle.transform.position;
        }
    }
}
