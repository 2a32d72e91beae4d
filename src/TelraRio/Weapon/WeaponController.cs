/*
 * Keeps a character's weapon list, shows only the selected weapon and forwards attacks to it.
 * Awake finds the Player and, when Owner is unset, the HitEntity on the same object, then selects
 * currentWeaponIndex. Attack stores the direction in attackTargetParameters, calls the overridable
 * InvokedAttack and then refreshes the ammo label. RangedWeapon.Shoot reads RangedWeaponHitResult
 * to aim at the crosshair point.
 */
using System;
using TelraRio.Character.CharacterController;
using UnityEngine;
using UnityEngine.UI;

namespace TelraRio.Weapon
{
    /// <summary>
    /// The weapons a character carries: one is held at a time, grenades are separate.
    /// </summary>
    public class WeaponController : MonoBehaviour
    {
        public Weapon[] Weapons = new Weapon[0];
        public RangeWeaponProjectile Grenades;
        public HitEntity Owner;
        public int currentWeaponIndex;
        public Text AmmoText;
        public RangedWeaponHitResult RangedWeaponHitResult = new RangedWeaponHitResult();

        protected Weapon currentWeapon;
        protected Player player;
        protected AttackTargetParameters attackTargetParameters = new AttackTargetParameters();

        /// <summary>
        /// Raised when another peer's shot from this character is shown (muzzle flash, sound).
        /// </summary>
        public event Action PerformAttackEvent;

        public Weapon CurrentWeapon
        {
            get { return currentWeapon; }
        }

        private void Awake()
        {
            player = GetComponent<Player>();
            if (!Owner)
                Owner = GetComponent<HitEntity>();
            InitWeapon(currentWeaponIndex);
        }

        public void InitWeapon(int index)
        {
            for (var i = 0; i < Weapons.Length; i++)
                Weapons[i].gameObject.SetActive(i == index);

            currentWeaponIndex = index;
            // An out-of-range index such as -1 deactivates every weapon and leaves no current
            // weapon, so attacks do nothing and the ammo label keeps its old text.
            currentWeapon = index >= 0 && index < Weapons.Length ? Weapons[index] : null;
            UpdateAmmoText(currentWeapon as RangedWeapon);
        }

        public void Attack(Vector3 direction)
        {
            attackTargetParameters.AttackMethod = AttackMethod.AttackByDirection;
            attackTargetParameters.Direction = direction;
            InvokedAttack();
            UpdateAmmoText(currentWeapon as RangedWeapon);
        }

        protected virtual void InvokedAttack()
        {
            if (currentWeapon)
                currentWeapon.Attack(Owner, attackTargetParameters.Direction);
        }

        protected virtual void Update()
        {
        }

        public void UpdateAmmoText(RangedWeapon weapon)
        {
            if (AmmoText && weapon)
                AmmoText.text = weapon.AmmoInCartridgeCount + "/" + weapon.AmmoOutOfCartridgeCount;
        }

        public void InvokPerformAttackEvent()
        {
            if (PerformAttackEvent != null)
                PerformAttackEvent();
        }
    }
}
