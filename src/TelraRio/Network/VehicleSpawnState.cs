/*
 * Spawn message with the vehicle type, material index, dummy driver index and driver Id. States
 * match by Id alone, and IsMoreActualThan always returns false, so none ranks newer than another.
 */
using TelraRio.Vehicle;
using TelraRio.Network;

namespace TelraRio.Network
{
	public class VehicleSpawnState : SpawnMessage, IActualizable
	{
		public VehicleList VehicleType;
		public int VehicleMaterialIndex;
    public ushort DummyDriverIndex;
    public ushort DriverId;

    public bool IsComparableWith(IActualizable other)
		{
			VehicleSpawnState otherEntity = other as VehicleSpawnState;
			if ((otherEntity == null) || (Id != otherEntity.Id))
			{
				return false;
			}

	    return true;
	  }

		public bool IsMoreActualThan(IActualizable other)
		{
			return false;
		}
	}
}
