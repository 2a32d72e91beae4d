/*
 * Projectile state with a byte TempId, the projectile kind and a detonate time. Matching uses the
 * NStateEntity helpers, which require the exact same runtime type and an equal Id.
 */
using TelraRio.Weapon;
using UnityEngine;

namespace TelraRio.Network
{
  public class ProjectileState : NStateEntity, IActualizable
  {
    public byte TempId;
    public Projectile.Kind Kind;
    public float DetonateTime;

    public bool IsComparableWith(IActualizable other)
    {
      return AIsComparableWithB(this, other);
    }

    public bool IsMoreActualThan(IActualizable other)
    {
      return AIsMoreActualThanB(this, other);
    }
  }
}
