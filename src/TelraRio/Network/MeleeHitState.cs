/*
 * Melee hit message with the owner Id, the controller's melee attack state and the weapon type.
 */
using TelraRio.Character;
using TelraRio.Weapon;

namespace TelraRio.Network
{
  public class MeleeHitState : IEncodable
  {
    public int OwnerId;
    public Character.CharacterController.MeleeAttackState MeleeAttackState;
    public MeleeWeapon.MeleeWeaponType MeleeWeaponType;
  }
}
