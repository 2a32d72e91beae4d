using UnityEngine;

namespace TelraRio.Vehicle
{
    /// <summary>
    /// Heat of a vehicle gun: each shot heats it, it cools over time, and once fully heated it
    /// cannot fire until it has cooled down completely.
    /// </summary>
    public class VehicleWeaponController : MonoBehaviour
    {
        public float HeatPerShot = 0.1f;
        public float CoolingPerSecond = 0.3f;
        public float Overheat;
        public bool MaxOverheated;

        public bool IsOverheat()
        {
            return MaxOverheated;
        }

        public void HeatUpByShot(TelraRio.Weapon.Weapon weapon)
        {
            UpdateOverheat(Overheat + HeatPerShot, MaxOverheated);
        }

        public void UpdateOverheat(float overheat, bool maxOverheated)
        {
            Overheat = Mathf.Clamp01(overheat);
            MaxOverheated = maxOverheated || Overheat >= 1f;
        }

        private void Update()
        {
            Overheat = Mathf.Max(0f, Overheat - CoolingPerSecond * Time.deltaTime);
            if (Overheat <= 0f)
                MaxOverheated = false;
        }
    }
}
