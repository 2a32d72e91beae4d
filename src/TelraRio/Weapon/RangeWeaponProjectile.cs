using TelraRio.Character.CharacterController;
using TelraRio.GlobalComponent;
using TelraRio.Network;
using TelraRio.Network.NState;
using TelraRio.Network.Shooting;
using UnityEngine;

namespace TelraRio.Weapon
{
    /// <summary>
    /// Fires projectiles. A client shows its own projectile at once under a temporary id and asks
    /// the server to fire; the server's projectile later takes that one over.
    /// </summary>
    public class RangeWeaponProjectile : RangedWeapon
    {
        private static byte lastTempId;

        public Projectile ProjectilePrefab;
        public float ProjectileSpeed = 20f;

        protected override void Shoot(HitEntity owner, Vector3 start, Vector3 direction)
        {
            // A client's own throw reaches the server as a ShootProjectileState (AttackByState), not by its input; another
            // player's throw reaches a client as the server's projectile.
            var player = owner as Player;
            if (ClientManager.IsNetworkActiv && player && !AvatarManager.Instance.IsLocal(player))
                return;

            var projectile = Spawn(owner, start, direction);
            if (!ClientManager.IsNetworkActiv || ClientManager.IsServer)
                return;

            if (++lastTempId == 0)
                lastTempId = 1;
            var processor = projectile.GetComponent<ProjectileStateProcessor>();
            processor.InitialId = lastTempId;
            NetworkShootManager.Instance.ClientSpawnedProjectiles[lastTempId] = processor;
            NetworkShootManager.Instance.ClientProjectileShooting(owner, start, direction, lastTempId, WeaponType == WeaponType.Grenade, TracerType);
        }

        /// <summary>
        /// Server side: fires the projectile a client asked for.
        /// </summary>
        public void AttackByState(ClientId client, ShootProjectileState state)
        {
            if (!ClientManager.IsServer)
                return;

            var owner = NetworkShootManager.Instance.GetEntityById((ushort)state.ShootOwnerId);
            var projectile = Spawn(owner, state.ShootPosition, state.ShootDirection);
            projectile.GetComponent<ProjectileStateProcessor>().InitialId = state.TempId;
            var specific = projectile.GetComponent<ProjectileSpecificStateProcessor>();
            if (specific)
                specific.SetClient(client);
        }

        private Projectile Spawn(HitEntity owner, Vector3 position, Vector3 direction)
        {
            var projectile = PoolManager.Instance.GetFromPool(ProjectilePrefab);
            projectile.transform.position = position;
            projectile.transform.rotation = Quaternion.LookRotation(direction);
            projectile.Init(Damage, ProjectileSpeed, owner);
            return projectile;
        }
    }
}
