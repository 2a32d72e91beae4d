/*
 * Input state for one vehicle. Any VehicleClientState or subclass with the same Id matches, and
 * IsMoreActualThan ranks by CheckIncrement on the base Increment.
 */
using TelraRio.Vehicle;

namespace TelraRio.Network
{
	public class VehicleClientState : NStateEntity, IActualizable
	{
		public VehicleInput VehicleInput;

		public bool IsComparableWith(IActualizable other)
		{
			VehicleClientState otherEntity = other as VehicleClientState;
			return otherEntity != null && Id == otherEntity.Id;
		}

		public bool IsMoreActualThan(IActualizable other)
		{
			if (!IsComparableWith(other))
			{
				return false;
			}
			VehicleClientState otherEntity = other as VehicleClientState;
			
			return otherEntity != null && BaseNStateProcessor.CheckIncrement(Increment, otherEntity.Increment);
		}
	}
}
