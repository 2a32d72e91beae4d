using UnityEngine;

namespace TelraRio.Weapon
{
    /// <summary>
    /// The magazine object shown on a ranged weapon.
    /// </summary>
    public class AmmoContainer : MonoBehaviour
    {
        public int AmmoCount;
    }
}
