using TelraRio.Character;
using UnityEngine;
using UnityEngine.UI;

namespace TelraRio.GlobalComponent
{
    /// <summary>
    /// Aiming settings: what shots hit, where a humanoid holds its weapon, and the crosshair.
    /// </summary>
    public class TargetManager : MonoBehaviour
    {
        public static TargetManager Instance;

        public LayerMask ShootingLayerMask;
        public Vector3 HumanoidWeaponHoldPosition = new Vector3(0, 1.4f, 0);
        public bool ColorCrosshair;
        public Image Crosshair;
        public Color CrosshairColor = Color.white;
        public Color TargetCrosshairColor = Color.red;

        private void Awake()
        {
            Instance = this;
        }

        // The crosshair shows the colour the weapon controller chose this frame.
        private void LateUpdate()
        {
            if (Crosshair)
                Crosshair.color = ColorCrosshair ? TargetCrosshairColor : CrosshairColor;
        }

        /// <summary>
        /// The ray through the centre of the screen.
        /// </summary>
        public Ray GetCameraScreenPointToRay()
        {
            var camera = CameraManager.Instance.UnityCamera.transform;
            return new Ray(camera.position, camera.forward);
        }
    }
}
