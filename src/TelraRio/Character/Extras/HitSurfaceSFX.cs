/*
 * Places a pooled hit effect at a surface point, faced along the hit normal, and hands it back to
 * the pool after LifeTime seconds.
 */
using TelraRio.GlobalComponent;
using UnityEngine;
using WeaponModule;

namespace TelraRio.Character.Extras
{
    /// <summary>
    /// Hit effects on surfaces.
    /// </summary>
    public class HitSurfaceSFX : MonoBehaviour
    {
        public static HitSurfaceSFX Instance;
        public GameObject HitPrefab;
        public float LifeTime = 2f;

        private void Awake()
        {
            // The last instance to wake is the one that Instance refers to.
            Instance = this;
        }

        public void Emit(Vector3 position, Vector3 normal, HitSurfaceList surface)
        {
            // Skipped when there is no prefab or no normal, since LookRotation needs a nonzero
            // direction.
            if (!HitPrefab || normal == Vector3.zero)
                return;

            var effect = PoolManager.Instance.GetFromPool(HitPrefab);
            effect.transform.position = position;
            effect.transform.rotation = Quaternion.LookRotation(normal);
            PoolManager.Instance.ReturnToPoolWithDelay(effect, LifeTime);
        }
    }
}
