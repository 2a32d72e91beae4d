/*
 * Plays a clip once at a world position through the static Instance, which Awake sets to the
 * latest awakened manager.
 */
using UnityEngine;

namespace TelraRio.GlobalComponent
{
    public class PointSoundManager : MonoBehaviour
    {
        public static PointSoundManager Instance;

        private void Awake()
        {
            Instance = this;
        }

        public void Play3DSoundOnPoint(Vector3 point, AudioClip clip)
        {
            AudioSource.PlayClipAtPoint(clip, point);
        }
    }
}
