/*
 * A shot that hit a target. All of its fields come from ShootTargetState and ShootMissState. One
 * constructor copies from a miss state and the other from a target state.
 */
using System;

namespace TelraRio.Network.Shooting
{
  [Serializable]
  public class ShootHitState : ShootTargetState
  {
    public ShootHitState() { }

    /// <summary>
    /// Only the base shot fields are copied. TargetId, ShootTime, HitPosition, IsHeadShot and
    /// Damage stay at their defaults.
    /// </summary>
    public ShootHitState(ShootMissState shootMissState) 
    {
      ShootOwnerId = shootMissState.ShootOwnerId;
      ShootPosition = shootMissState.ShootPosition;
      ShootDirection = shootMissState.ShootDirection;
      TracerType = shootMissState.TracerType;
    }

    /// <summary>
    /// Copies every field of the target state, including the hit data.
    /// </summary>
    public ShootHitState(ShootTargetState shootTargetState) {
      ShootOwnerId = shootTargetState.ShootOwnerId;
      ShootPosition = shootTargetState.ShootPosition;
      ShootDirection = shootTargetState.ShootDirection;
      TracerType = shootTargetState.TracerType;
      TargetId = shootTargetState.TargetId;
      ShootTime = shootTargetState.ShootTime;
      HitPosition = shootTargetState.HitPosition;
      IsHeadShot = shootTargetState.IsHeadShot;
      Damage = shootTargetState.Damage;
    }
  }
}
