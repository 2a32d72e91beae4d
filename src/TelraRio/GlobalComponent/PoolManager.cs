/*
 * Hands out reusable instances of prefabs and takes them back. GetFromPool dequeues a parked
 * instance of the prefab or instantiates a new one and records its prefab. ReturnToPool first runs
 * any one-shot before-return actions, then parks the instance deactivated under this object, or
 * destroys it when it has no recorded prefab. A per-instance take counter lets a delayed return
 * notice that the instance was returned and taken again meanwhile, so the delayed return leaves
 * the new use alone.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TelraRio.GlobalComponent
{
    /// <summary>
    /// Reuses instances of prefabs. A returned instance is deactivated and kept for the next
    /// GetFromPool of the same prefab; an object that did not come from the pool is destroyed.
    /// IInitable components are initialised on the way out and deinitialised on the way back.
    /// </summary>
    public class PoolManager : MonoBehaviour
    {
        private static PoolManager instance;

        /// <summary>
        /// Parked instances per prefab; a queue can still hold instances destroyed while parked,
        /// which GetFromPool discards.
        /// </summary>
        private readonly Dictionary<GameObject, Queue<GameObject>> pools = new Dictionary<GameObject, Queue<GameObject>>();
        /// <summary>
        /// Every instance this manager instantiated, mapped to its prefab; being a key here is what
        /// decides between parking and destroying on return.
        /// </summary>
        private readonly Dictionary<GameObject, GameObject> instanceToPrefab = new Dictionary<GameObject, GameObject>();
        private readonly Dictionary<GameObject, Action<GameObject>> beforeReturnEvents = new Dictionary<GameObject, Action<GameObject>>();
        // Counts how often each instance was taken, so a delayed return skips an instance taken again.
        private readonly Dictionary<GameObject, int> takeCounts = new Dictionary<GameObject, int>();

        public static PoolManager Instance
        {
            get
            {
                // Falls back to a scene search when Awake has not run yet or the stored manager
                // was destroyed.
                if (!instance)
                    instance = FindObjectOfType<PoolManager>();
                return instance;
            }
        }

        private void Awake()
        {
            instance = this;
        }

        #region Pool

        public GameObject GetFromPool(GameObject prefab)
        {
            Queue<GameObject> pool;
            if (!pools.TryGetValue(prefab, out pool))
            {
                pool = new Queue<GameObject>();
                pools.Add(prefab, pool);
            }

            GameObject result = null;
            // Unity's bool conversion is false for destroyed objects, so dead entries are dequeued
            // and dropped until a live one turns up or the queue is empty.
            while (pool.Count > 0 && !result)
            {
                result = pool.Dequeue();
            }
            if (!result)
            {
                result = (GameObject)Instantiate(prefab);
                // Only new instances need recording; reused ones are already mapped to this
                // prefab.
                instanceToPrefab[result] = prefab;
            }

            // Detaches from the manager, which is the parent of every parked instance.
            result.transform.SetParent(null);
            result.SetActive(true);
            int count;
            // A missing entry leaves count at 0, so the first take stores 1 and the next take of
            // the same instance stores 2.
            takeCounts.TryGetValue(result, out count);
            takeCounts[result] = count + 1;
            // The true argument includes inactive children, so components on disabled children are
            // initialised too.
            foreach (var initable in result.GetComponentsInChildren<IInitable>(true))
            {
                initable.Init();
            }
            return result;
        }

        public T GetFromPool<T>(T prefab) where T : Component
        {
            return GetFromPool(prefab.gameObject).GetComponent<T>();
        }

        public void ReturnToPool(GameObject poolingObject)
        {
            if (!poolingObject)
                return;

            Action<GameObject> beforeReturn;
            // The entry is removed before the action runs, so the action fires once and is not run
            // again if it returns the object itself.
            if (beforeReturnEvents.TryGetValue(poolingObject, out beforeReturn))
            {
                beforeReturnEvents.Remove(poolingObject);
                beforeReturn(poolingObject);
            }

            GameObject prefab;
            if (!instanceToPrefab.TryGetValue(poolingObject, out prefab))
            {
                Destroy(poolingObject);
                return;
            }

            // Already back (an object may be hidden before it is returned).
            if (pools[prefab].Contains(poolingObject))
                return;

            // DeInit runs while the object is still active, before it is hidden and parked.
            foreach (var initable in poolingObject.GetComponentsInChildren<IInitable>(true))
            {
                initable.DeInit();
            }
            poolingObject.SetActive(false);
            poolingObject.transform.SetParent(transform);
            pools[prefab].Enqueue(poolingObject);
        }

        public void ReturnToPool(Component poolingObject)
        {
            if (poolingObject)
                ReturnToPool(poolingObject.gameObject);
        }

        public void ReturnToPoolWithDelay(GameObject poolingObject, float delay)
        {
            int count;
            // Snapshots the take count now; the coroutine compares against it after the delay.
            takeCounts.TryGetValue(poolingObject, out count);
            StartCoroutine(ReturnWithDelay(poolingObject, count, delay));
        }

        public void ReturnToPoolWithDelay(Component poolingObject, float delay)
        {
            ReturnToPoolWithDelay(poolingObject.gameObject, delay);
        }

        /// <summary>
        /// The action runs once, just before the object is next returned.
        /// </summary>
        public void AddBeforeReturnEvent(GameObject poolingObject, Action<GameObject> action)
        {
            Action<GameObject> current;
            beforeReturnEvents.TryGetValue(poolingObject, out current);
            // Delegate addition with a missing entry (null) yields just the new action; later
            // additions chain after earlier ones.
            beforeReturnEvents[poolingObject] = current + action;
        }

        public void AddBeforeReturnEvent(Component poolingObject, Action<GameObject> action)
        {
            AddBeforeReturnEvent(poolingObject.gameObject, action);
        }

        private IEnumerator ReturnWithDelay(GameObject poolingObject, int takeCount, float delay)
        {
            yield return new WaitForSeconds(delay);

            int count;
            takeCounts.TryGetValue(poolingObject, out count);
            // Example: an instance taken once has count 1 and a delayed return snapshots 1; if it
            // is returned early and taken again, the count becomes 2, so this check skips the
            // stale return.
            if (poolingObject && count == takeCount)
                ReturnToPool(poolingObject);
        }

        #endregion
    }
}
