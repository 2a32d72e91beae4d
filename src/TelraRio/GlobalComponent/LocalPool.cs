using System.Collections.Generic;
using UnityEngine;

namespace TelraRio.GlobalComponent
{
    /// <summary>
    /// A small pool of one prefab's instances kept under one parent. A returned instance is
    /// deactivated; a taken one becomes the parent's last child.
    /// </summary>
    public class LocalPool
    {
        private readonly Transform parent;
        private readonly Queue<GameObject> free = new Queue<GameObject>();

        public LocalPool(GameObject prefab, int count, Transform parent)
        {
            this.parent = parent;
            for (int i = 0; i < count; i++)
                ReturnToPool(Create(prefab));
        }

        public GameObject GetFromPool(GameObject prefab)
        {
            GameObject result = null;
            while (free.Count > 0 && !result)
                result = free.Dequeue();
            if (!result)
                result = Create(prefab);
            result.transform.SetAsLastSibling();
            return result;
        }

        public void ReturnToPool(GameObject poolingObject)
        {
            poolingObject.SetActive(false);
            free.Enqueue(poolingObject);
        }

        private GameObject Create(GameObject prefab)
        {
            var result = Object.Instantiate(prefab);
            result.transform.SetParent(parent, false);
            return result;
        }
    }
}
