/*
 * A shot aimed at a target, adding its target Id, time, damage, hit point and headshot flag. The
 * copying constructor takes only the base shot fields, so these start at zero or false.
 */
using System;
using UnityEngine;

namespace TelraRio.Network.Shooting
{
  [Serializable]
  public class ShootTargetState : ShootMissState
  {
    public int TargetId;
    public float ShootTime;
    public float Damage;
    public Vector3 HitPosition;
    public bool IsHeadShot;

    public ShootTargetState() { }

    public ShootTargetState(ShootMissState shootMissState)
    {
      ShootOwnerId = shootMissState.ShootOwnerId;
      ShootPosition = shootMissState.ShootPosition;
      ShootDirection = shootMissState.ShootDirection;
      TracerType = shootMissState.TracerType;
    }
  }
}
