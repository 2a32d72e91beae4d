using TelraRio.Vehicle;

namespace TelraRio.Network
{
  /// <summary>
  /// Full server vehicle snapshot, including the driver's Id and health.
  /// </summary>
  public class VehicleState : NStateEntity, IActualizable
  {
    public float VehicleHP;
    public VehicleInput VehicleInput;
    public VehiclesManager.VehicleControllerType VehicleControllerType;
    public ushort DriverId;
    public float DriverHP;
    public bool IsDead;
    public bool DriverIsPlayer;

    public bool IsComparableWith(IActualizable other)
    {
      VehicleState otherEntity = other as VehicleState;
      return otherEntity != null && Id == otherEntity.Id;
    }

    /// <summary>
    /// A newer Increment, across the byte's wrap, for the same Id and type counts as newer.
    /// </summary>
    public bool IsMoreActualThan(IActualizable other)
    {
      if (!IsComparableWith(other))
      {
        return false;
      }
      VehicleState otherEntity = other as VehicleState;

      return otherEntity != null && BaseNStateProcessor.CheckIncrement(Increment, otherEntity.Increment);
    }

  }
}
