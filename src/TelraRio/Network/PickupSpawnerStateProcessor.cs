/*
 * Syncs a pickup spawner's respawn timer and the kind of pickup it holds. GetEntity adds the
 * normalized timer and the pickup type and subtype to the base state, and uses Money with subtype
 * -1 when no pickup is set up. ApplyEntity checks the increment, runs the base bookkeeping and
 * stores the state. It overwrites the local timer only when the two differ by more than 0.1, so
 * small drift does not cause jumps. A timeout does nothing.
 */
using TelraRio.PickUps;
using UnityEngine;

namespace TelraRio.Network
{
    public class PickupSpawnerStateProcessor : NStateProcessor<PickupSpawnerState>
    {
        public PickupSpawner Spawner;
        public PickupSpawnerState LastPickupSpawnerState;

        const float NormalizedTimerValueMaxError = 0.1f;

        void Awake()
        {
            Spawner = GetComponent<PickupSpawner>();
        }

        public override PickupSpawnerState GetEntity()
        {
            PickupSpawnerState state = base.GetEntity();
            state.NormalizedTimerValue = Spawner.NormalizedTimerValue;
            if (Spawner.InitedPickup)
            {
                state.PickupType = Spawner.InitedPickup.GetPickupType();
                state.PickupSubType = Spawner.InitedPickup.GetPickupSubType();
            }

            else
            {
                state.PickupType = PickupType.Money;
                state.PickupSubType = -1;
            }

            return state;
        }

        public override void ApplyEntity(PickupSpawnerState entity)
        {
            if (LastSyncEntity != null && !CheckIncrement(entity.Increment, LastSyncEntity.Increment))
            {
                return;
            }

            base.ApplyEntity(entity);

            LastPickupSpawnerState = entity;
            // Example: a local 0.50 against a received 0.55 is kept, while a received 0.65
            // replaces it.
            if (Mathf.Abs(Spawner.NormalizedTimerValue - entity.NormalizedTimerValue) > NormalizedTimerValueMaxError)
            {
                Spawner.NormalizedTimerValue = entity.NormalizedTimerValue;
            }
        }

        public override ushort GetId()
        {
            // The id comes from the spawner's StaticID, so Awake must have set Spawner first.
            return Spawner.StaticID;
        }

        protected override void OnTimeoutAction()
        {

        }
    }
}
