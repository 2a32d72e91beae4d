/*
 * A shot that launches a projectile, adding a byte TempId and a grenade flag. The copying
 * constructor fills only the base shot fields, so TempId starts at zero and IsGrenade at false.
 */
using System;

namespace TelraRio.Network.Shooting
{
  [Serializable]
  public class ShootProjectileState : ShootMissState
  {
    public byte TempId;
    public bool IsGrenade;

    public ShootProjectileState() { }

    public ShootProjectileState(ShootMissState shootMissState)
    {
      ShootOwnerId = shootMissState.ShootOwnerId;
      ShootPosition = shootMissState.ShootPosition;
      ShootDirection = shootMissState.ShootDirection;
      TracerType = shootMissState.TracerType;
    }
  }
}
