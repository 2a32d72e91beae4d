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
    }
}
