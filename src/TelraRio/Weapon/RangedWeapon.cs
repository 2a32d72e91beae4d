/*
 * Fires a cartridge-fed gun. Attack spends one round per shot, spaced at least AttackDelay apart,
 * and starts a reload instead of firing when the cartridge is empty. A reload started by
 * RechargeCall completes in Update after RechargeTime, and shots are blocked until then. Shoot
 * aims at the owner's crosshair hit when there is one, then passes the shot to NetworkShootManager
 * or, offline, raycasts up to 100 units itself.
 */
using TelraRio.Character.CharacterController;
using TelraRio.Network;
using TelraRio.Network.Shooting;
using UnityEngine;

namespace TelraRio.Weapon
{
    /// <summary>
    /// A gun with a cartridge: each shot takes one round, an empty cartridge is reloaded from the
    /// spare ammo. Shots go through the NetworkShootManager while the network runs.
    /// </summary>
    public class RangedWeapon : Weapon
    {
        public Transform Muzzle;
        public TracerType TracerType;
        public float AttackDelay = 0.2f;
        public float RechargeTime = 1.5f;
        public int AmmoCartridgeCapacity = 30;
        public int AmmoInCartridgeCount;
        public int AmmoOutOfCartridgeCount;
        public AmmoContainer AmmoContainer;
        public bool IsRecharging;

        private float rechargeEndTime;
        private float nextAttackTime;

        public int AmmoCount
        {
            get { return AmmoInCartridgeCount + AmmoOutOfCartridgeCount; }
        }

        public void Init()
        {
            // Only the cartridge is filled and the spare count keeps its value; nextAttackTime 0
            // lets the first shot fire at once.
            AmmoInCartridgeCount = AmmoCartridgeCapacity;
            IsRecharging = false;
            nextAttackTime = 0;
        }

        public void RechargeCall(bool recharge)
        {
            // The call is ignored when no reload is asked for, one is already running, no spares
            // remain or the cartridge is full, so repeated calls never push rechargeEndTime back.
            if (!recharge || IsRecharging || AmmoOutOfCartridgeCount <= 0 || AmmoInCartridgeCount >= AmmoCartridgeCapacity)
                return;

            IsRecharging = true;
            rechargeEndTime = Time.time + RechargeTime;
        }

        private void Update()
        {
            if (!IsRecharging || Time.time < rechargeEndTime)
                return;

            // Moves what the cartridge lacks, capped by the spares: with capacity 30, 4 loaded and
            // 10 spare, count is 10, leaving 14 and 0.
            var count = Mathf.Min(AmmoCartridgeCapacity - AmmoInCartridgeCount, AmmoOutOfCartridgeCount);
            AmmoInCartridgeCount += count;
            AmmoOutOfCartridgeCount -= count;
            IsRecharging = false;
        }

        public override void Attack(HitEntity owner, Vector3 direction)
        {
            if (IsRecharging || Time.time < nextAttackTime)
                return;
            if (AmmoInCartridgeCount <= 0)
            {
                // An empty trigger pull spends no round and sets no delay; it only requests a
                // reload, which does nothing when no spares remain.
                RechargeCall(true);
                return;
            }

            AmmoInCartridgeCount--;
            nextAttackTime = Time.time + AttackDelay;
            Shoot(owner, Muzzle ? Muzzle.position : transform.position, direction);
        }

        protected virtual void Shoot(HitEntity owner, Vector3 start, Vector3 direction)
        {
            // A controller that aims from the camera ray sends the shot to the point under the crosshair.
            var controller = owner ? owner.GetComponent<WeaponController>() : null;
            if (controller && controller.RangedWeaponHitResult.IsHit)
                direction = controller.RangedWeaponHitResult.HitPoint - start;

            if (ClientManager.IsNetworkActiv && NetworkShootManager.Instance)
            {
                NetworkShootManager.Instance.ClientShooting(owner, start, direction, Damage, TracerType);
                return;
            }

            RaycastHit hit;
            if (!Physics.Raycast(start, direction, out hit, 100f))
                return;

            var target = hit.collider.GetComponentInParent<HitEntity>();
            // A ray whose first hit is the shooter's own collider stops there and deals no damage.
            if (target && target != owner)
                target.OnHit(HitEntity.DamageType.Bullet, owner, Damage, hit.point, direction, false, this);
        }
    }
}
