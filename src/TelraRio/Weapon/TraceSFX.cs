using UnityEngine;

namespace TelraRio.Weapon
{
    /// <summary>
    /// A bullet tracer effect prefab.
    /// </summary>
    public class TraceSFX : MonoBehaviour
    {
    }
}
