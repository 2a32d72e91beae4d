/*
 * Turret network state adding whether it has a target and that target's Id.
 */
using TelraRio.Network;
using TelraRio.Weapon;

public class TurretSate : NStateEntity  {
  public bool HasTarget;
  public ushort TargetId;
}
