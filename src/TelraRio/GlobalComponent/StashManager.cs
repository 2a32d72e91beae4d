using System.Collections.Generic;
using TelraRio.Network.NState;
using UnityEngine;

namespace TelraRio.GlobalComponent
{
    /// <summary>
    /// Finds the pseudo-dynamic objects of the loaded location.
    /// </summary>
    public class StashManager : MonoBehaviour
    {
        private static StashManager instance;

        public static StashManager Instance
        {
            get
            {
                if (!instance)
                    instance = FindObjectOfType<StashManager>();
                return instance;
            }
        }

        private void Awake()
        {
            instance = this;
        }

        /// <summary>
        /// The state processors of all loaded pseudo-dynamic objects, keyed by static id.
        /// </summary>
        public Dictionary<ushort, PdoStateProcessor> GetPdoStateProcessors()
        {
            var result = new Dictionary<ushort, PdoStateProcessor>();
            foreach (var processor in FindObjectsOfType<PdoStateProcessor>())
            {
                result[processor.GetComponent<PseudoDynamicObject>().StaticId] = processor;
            }
            return result;
        }
    }
}
