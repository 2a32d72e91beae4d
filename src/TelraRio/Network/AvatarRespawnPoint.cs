/*
 * Decides on the server when a spawn point may take an avatar. Any player collider inside the
 * point's trigger, or a call to ObjectSpawnedOnPoint, marks it unavailable and restarts a 0.3
 * second timer. FixedUpdate runs the timer down and sets the point available again once it has
 * expired. OnDrawGizmos draws the point and its trigger sphere when the parent AvatarManager
 * enables debug display.
 */
using TelraRio.Character.CharacterController;
using TelraRio.Tools;
using UnityEngine;

namespace TelraRio.Network
{
    public class AvatarRespawnPoint : MonoBehaviour
    {
        private const float DisableTimeout = 0.3f;
        /// <summary>
        /// Starts false, and is only set true by the server's FixedUpdate once no timer is running.
        /// </summary>
        [HideInNormalInspector] public bool IsAvaibleToSpawn = false;
        private float disableTimer = 0;
        private AvatarManager avatarManager;
        private SphereCollider sensor;

        public void ObjectSpawnedOnPoint()
        {
            DisableSpawn();
        }

        private void FixedUpdate()
        {
            if (!ClientManager.IsServer) return;

            // Inside FixedUpdate, Time.deltaTime returns the fixed step. The timer may end
            // slightly below zero, and the next step then sets the flag.
            if (disableTimer > 0) disableTimer -= Time.deltaTime;
            else IsAvaibleToSpawn = true;
        }

        private void DisableSpawn()
        {
            IsAvaibleToSpawn = false;
            disableTimer = DisableTimeout;
        }

        /// <summary>
        /// Unity calls this on every physics step while the collider overlaps, so a player standing
        /// on the point keeps restarting the timer.
        /// </summary>
        private void OnTriggerStay(Collider col)
        {
            if (!ClientManager.IsServer) return;

            bool isPlayer = col.GetComponentInParent<Player>() != null;
            if (isPlayer)
            {
                DisableSpawn();
            }
        }

        //дебаг
        private void OnDrawGizmos()
        {
            if (!avatarManager)
            {
                avatarManager = GetComponentInParent<AvatarManager>();
                if (!avatarManager) return;
            }
            if (!avatarManager.DebugShowRespawnPoints) return;

            // With DebugShowUsedPointsStatus set, only membership in AvatarRespawnPoints counts;
            // otherwise the point must also be available.
            bool isAvaibleStatus = avatarManager.DebugShowUsedPointsStatus
                ? avatarManager.AvatarRespawnPoints.Contains(this)
                : IsAvaibleToSpawn && avatarManager.AvatarRespawnPoints.Contains(this);

            Gizmos.color = Color.red;
            Gizmos.DrawSphere(transform.position, avatarManager.DebugRespawnPointSize);

            if (!sensor)
            {
                sensor = GetComponent<SphereCollider>();
                if (!sensor)
                {
                    Debug.Log("Not found sensor for respawn point", this); return;
                }
            }
            Gizmos.color = isAvaibleStatus
                ? new Color(0, 1, 0, DisableTimeout)
                : new Color(1, 0, 0, DisableTimeout);
            Gizmos.DrawSphere(transform.position + sensor.center, sensor.radius);
        }
    }
}
