/*
 * Base for every weapon, holding its name, icon, kind and Damage. All three Attack overloads
 * funnel into the virtual direction form, which does nothing here. The aimed flag is ignored, and
 * the victim form aims from the owner's position to the victim's.
 */
using TelraRio.Character.CharacterController;
using UnityEngine;

namespace TelraRio.Weapon
{
    public class Weapon : MonoBehaviour
    {
        public string Name;
        public Sprite image;
        public WeaponType WeaponType;
        public float Damage = 10f;

        public virtual void Attack(HitEntity owner, Vector3 direction)
        {
        }

        /// <summary>
        /// Attacks straight ahead of the owner.
        /// </summary>
        public void Attack(HitEntity owner, bool aimed)
        {
            Attack(owner, owner.transform.forward);
        }

        public void Attack(HitEntity owner, HitEntity victim)
        {
            Attack(owner, victim.transform.position - owner.transform.position);
        }
    }
}
