using TelraRio.Character.CharacterController;
using TelraRio.Network;
using UnityEngine;

namespace TelraRio.Weapon
{
    public class MeleeWeapon : Weapon
    {
        /// <summary>
        /// Sent in 3 bits, and Regular..Sword in 2 bits over 0..2 for smart NPCs.
        /// </summary>
        public enum MeleeWeaponType
        {
            Hand,
            Regular,
            Sword
        }

        public MeleeWeaponType MeleeType;
        public MeleeAttackState AttackState = MeleeAttackState.PunchLeft1;
        public float AttackDelay = 0.5f;

        private float nextAttackTime;

        /// <summary>
        /// Swings, once per AttackDelay: the owner plays it here, and while the network runs every other peer plays it too.
        /// </summary>
        public override void Attack(HitEntity owner, Vector3 direction)
        {
            if (Time.time < nextAttackTime)
                return;
            nextAttackTime = Time.time + AttackDelay;
            var player = owner as Player;
            if (player && player.animController)
                player.animController.ProceedMeleeHit(AttackState, MeleeType);
            if (ClientManager.IsNetworkActiv && MeleeSystemManager.Instance)
                MeleeSystemManager.Instance.SendMeleeHit(owner, AttackState, MeleeType);
        }
    }
}
