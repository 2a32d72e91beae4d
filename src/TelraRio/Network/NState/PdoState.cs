/*
 * Adds no fields to NStateEntity, so it carries only the base Id, transform, velocities and
 * Increment.
 */
using TelraRio.Character;
using TelraRio.GlobalComponent;
using TelraRio.Network;
using UnityEngine;

namespace TelraRio.Network.NState
{
  public class PdoState : NStateEntity, IActualizable
  {
    public bool IsComparableWith(IActualizable other)
    {
      PdoState otherEntity = other as PdoState;
      // Any PdoState or subclass with the same Id matches. IsMoreActualThan then ranks by
      // CheckIncrement on Increment.
      return otherEntity != null && Id == otherEntity.Id;
    }

    public bool IsMoreActualThan(IActualizable other)
    {
      if (!IsComparableWith(other))
      {
        return false;
      }
      PdoState otherEntity = other as PdoState;

      return otherEntity != null && BaseNStateProcessor.CheckIncrement(Increment, otherEntity.Increment);
    }
  }
}
