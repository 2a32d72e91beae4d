/*
 * Base network state with Id, transform, velocities and a byte Increment. Its static helpers let
 * subclasses implement IActualizable.
 */
using UnityEngine;

namespace TelraRio.Network
{
  public class NStateEntity : IEncodable
  {
    public ushort Id;
    public Vector3 Position;
    public Quaternion Rotation;
    public Vector3 Velocity;
    public Vector3 AngularVelocity;
    public byte Increment;

    public static bool AIsComparableWithB<T>(T a, IActualizable b) where T : NStateEntity
    {
      // Requires the exact same runtime type, so a subclass never matches its base, and then an
      // equal Id.
      if (b.GetType() != a.GetType())
      {
        return false;
      }

      T bEntity = b as T;
      return bEntity != null && a.Id == bEntity.Id;
    }

    public static bool AIsMoreActualThanB<T>(T a, IActualizable b) where T : NStateEntity
    {
      if (!AIsComparableWithB(a, b))
      {
        return false;
      }

      var bEntity = b as T;

      // Once the two match, recency is decided by CheckIncrement on the two Increments.
      return bEntity != null && BaseNStateProcessor.CheckIncrement(a.Increment, bEntity.Increment);
    }
  }
}
