// Stand-in for UnityEngine.Camera: projects points onto the screen the stand-in reports; nothing is rendered.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView = 60;

        // Perspective projection from the camera's pose: pixels from the bottom left, z the depth in world units.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float f = Screen.height / 2f / Mathf.Tan(fieldOfView / 2 * Mathf.Deg2Rad);
            return new Vector3(Screen.width / 2f + p.x * f / p.z, Screen.height / 2f + p.y * f / p.z, p.z);
        }
    }
}
