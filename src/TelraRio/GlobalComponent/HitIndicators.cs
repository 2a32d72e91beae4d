using UnityEngine;

namespace TelraRio.GlobalComponent
{
    /// <summary>
    /// Shows the local player that its shot landed or where it was shot from.
    /// </summary>
    public class HitIndicators : MonoBehaviour
    {
        public static HitIndicators Instance;
        public float LastTargetHitTime;
        public Vector3 LastShootPosition;

        private void Awake()
        {
            Instance = this;
        }

        public void TargetHitted()
        {
            LastTargetHitTime = Time.time;
        }

        public void LocalPlayerGetShoot(Vector3 shootPosition, bool isHit)
        {
            LastShootPosition = shootPosition;
        }
    }
}
