/*
 * Vehicle state with HP, death, ground, gun overheat and max-overheat values, plus a
 * LastStateIncrement. Two states match when they share an Id, and recency is ranked by
 * CheckIncrement on LastStateIncrement instead of the base Increment.
 */
using TelraRio.Vehicle;

namespace TelraRio.Network
{
	public class VehicleClientCallbackState : NStateEntity, IActualizable
	{
		public float VehicleHP;
		public bool IsDead;
		/// <summary>
		/// Starts true, unlike the other flags, which default to false.
		/// </summary>
		public bool OnGround = true;
		public byte LastStateIncrement;
		public float GunOverheat;
		public bool MaxOverheated;

		public bool IsComparableWith(IActualizable other)
		{
			VehicleClientCallbackState otherEntity = other as VehicleClientCallbackState;
			return otherEntity != null && Id == otherEntity.Id;
		}

		public bool IsMoreActualThan(IActualizable other)
		{
			if (!IsComparableWith(other))
			{
				return false;
			}
			VehicleClientCallbackState otherEntity = other as VehicleClientCallbackState;
			
			return otherEntity != null && BaseNStateProcessor.CheckIncrement(LastStateIncrement, otherEntity.LastStateIncrement);
		}
	}
}
