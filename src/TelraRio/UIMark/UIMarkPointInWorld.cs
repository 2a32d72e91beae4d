using UnityEngine;

namespace TelraRio.UIMark
{
    /// <summary>
    /// A point in the world that the UI marks on screen.
    /// </summary>
    public class UIMarkPointInWorld : MonoBehaviour
    {
    }
}
