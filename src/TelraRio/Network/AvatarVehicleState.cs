namespace TelraRio.Network
{
    /// <summary>
    /// Request or answer for entering or leaving a vehicle; Allowed carries the decision.
    /// </summary>
    public class AvatarVehicleState : NStateEntity, IActualizable
    {
        public ushort VehicleId;
        public float hp;
        public bool GetInToCar;
        public bool Allowed;

        public bool IsComparableWith(IActualizable other)
        {
            AvatarVehicleState syncInfo = other as AvatarVehicleState;

            if (syncInfo == null || Id != syncInfo.Id)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Only a state for the same Id with a newer Increment, across the byte's wrap, counts as
        /// newer; equal increments are not newer.
        /// </summary>
        public bool IsMoreActualThan(IActualizable other)
        {
            if (!IsComparableWith(other))
            {
                return false;
            }

            AvatarVehicleState syncInfo = other as AvatarVehicleState;

            return syncInfo != null && BaseNStateProcessor.CheckIncrement(Increment, syncInfo.Increment);
        }

        public override string ToString()
        {
            return string.Format("VehicleId: {0}, GetInToCar: {1}, Id: {2}", VehicleId, GetInToCar, Id);
        }
    }
}
