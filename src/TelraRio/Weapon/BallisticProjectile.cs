namespace TelraRio.Weapon
{
    public class BallisticProjectile : Projectile
    {
        /// <summary>
        /// Velocity bound of the projectile state encoding; its reader assumes 150.
        /// </summary>
        public const float MaxProjectileVelocity = 150f;
    }
}
