using UnityEngine;

namespace TelraRio.Character.CollisionSystem
{
    /// <summary>
    /// Marks a collider that exists only for hit tests and takes no part in physical collisions.
    /// </summary>
    public class IgnoreCollision : MonoBehaviour
    {
    }
}
