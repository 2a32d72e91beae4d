/*
 * Health component of a vehicle whose id and driver are found through the DrivableVehicle above
 * it; Initialization and OnDie refresh the smoke and wreck objects around the base behaviour.
 */
using TelraRio.Character.CharacterController;
using UnityEngine;

namespace TelraRio.Vehicle
{
    /// <summary>
    /// Health of a vehicle; it smokes below half health and leaves a wreck when destroyed.
    /// </summary>
    public class VehicleStatus : HitEntity
    {
        public GameObject Smoke;
        public GameObject DestroyedObject;

        public override ushort GetEntityId()
        {
            // 0 when no manager exists or the vehicle is not registered.
            return VehiclesManager.Instance ? VehiclesManager.Instance.GetVehicleId(GetComponentInParent<DrivableVehicle>()) : (ushort)0;
        }

        public HitEntity GetVehicleDriver()
        {
            var vehicle = GetComponentInParent<DrivableVehicle>();
            return vehicle ? vehicle.CurrentDriver : null;
        }

        public override void Initialization()
        {
            base.Initialization();
            // A pooled vehicle taken again starts without its wreck.
            if (DestroyedObject)
                DestroyedObject.SetActive(false);
            UpdateSmokeState();
        }

        public void UpdateSmokeState()
        {
            // With Max 1000, Current 499 smokes and 500 does not; a dead vehicle never smokes.
            if (Smoke)
                Smoke.SetActive(!IsDead && Health.Current < Health.Max / 2);
        }

        protected override void OnDie(HitEntity killer = null, TelraRio.Weapon.Weapon weapon = null)
        {
            base.OnDie(killer, weapon);
            UpdateSmokeState();
            if (DestroyedObject)
                DestroyedObject.SetActive(true);
        }
    }
}
