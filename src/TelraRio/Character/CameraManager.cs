/*
 * Publishes the last awakened instance statically, falling back to this object's Camera when
 * UnityCamera is unset.
 */
using UnityEngine;

namespace TelraRio.Character
{
    public class CameraManager : MonoBehaviour
    {
        public static CameraManager Instance;
        public Camera UnityCamera;

        private void Awake()
        {
            Instance = this;
            if (!UnityCamera)
                UnityCamera = GetComponent<Camera>();
        }
    }
}
