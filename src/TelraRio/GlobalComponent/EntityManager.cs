/*
 * Offers one shared instance whose death callback writes the dead entity's name to the Unity log.
 */
using TelraRio.Character.CharacterController;
using UnityEngine;

namespace TelraRio.GlobalComponent
{
    /// <summary>
    /// Told of every death.
    /// </summary>
    public class EntityManager
    {
        public static readonly EntityManager Instance = new EntityManager();

        public void OnDeath(HitEntity entity)
        {
            Debug.Log(entity.name + " died");
        }
    }
}
