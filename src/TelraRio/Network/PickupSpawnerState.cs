/*
 * State of one pickup spawner: its normalized timer value, pickup type and subtype. Recency is
 * ranked by CheckIncrement on the base Increment.
 */
using TelraRio.PickUps;

namespace TelraRio.Network
{
  public class PickupSpawnerState : NStateEntity, IActualizable
  {
    public float NormalizedTimerValue;
    public PickupType PickupType;
    public int PickupSubType;

    public bool IsComparableWith(IActualizable other)
    {
      // The cast also accepts subclass instances, so any PickupSpawnerState or subclass with the
      // same Id matches.
      PickupSpawnerState otherEntity = other as PickupSpawnerState;
      return otherEntity != null && Id == otherEntity.Id;
    }

    /// <summary>
    /// Same Id and type required; ranked by Increment across the byte's wrap.
    /// </summary>
    public bool IsMoreActualThan(IActualizable other)
    {
      if (!IsComparableWith(other))
      {
        return false;
      }
      PickupSpawnerState otherEntity = other as PickupSpawnerState;

      return otherEntity != null && BaseNStateProcessor.CheckIncrement(Increment, otherEntity.Increment);
    }
  }
}
