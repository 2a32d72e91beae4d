using TelraRio.GlobalComponent;
using UnityEngine;

namespace TelraRio.Weapon
{
    public class WeaponManager : MonoBehaviour
    {
        public static WeaponManager Instance;
        public float TraceLifeTime = 0.5f;

        private void Awake()
        {
            Instance = this;
        }

        /// <summary>
        /// Shows a tracer from start along direction; a null trace shows nothing.
        /// </summary>
        public void StartTraceSfx(TraceSFX trace, Vector3 start, Vector3 direction)
        {
            if (!trace || direction == Vector3.zero)
                return;

            // No renderer: the tracer is told on the console.
            Debug.Log("tracer " + trace.name + " from " + start);
            var instance = PoolManager.Instance.GetFromPool(trace);
            instance.transform.position = start;
            instance.transform.rotation = Quaternion.LookRotation(direction);
            PoolManager.Instance.ReturnToPoolWithDelay(instance.gameObject, TraceLifeTime);
        }
    }
}
