using UnityEngine;

namespace TelraRio.MiniMap
{
    /// <summary>
    /// The avatar's marker on the minimap.
    /// </summary>
    public class AvatarMiniMapMark : MonoBehaviour
    {
    }
}
