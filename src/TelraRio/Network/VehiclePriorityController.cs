/*
 * Gives vehicle state the same priority, 1, for every client, and limits vehicle spawn messages to
 * clients with a server-side avatar.
 */
using UnityEngine;

namespace TelraRio.Network
{
    public class VehiclePriorityController : NPriorityController
    {
        #region NPriorityController

        protected override float GetPriorityForPlayer(ClientId client)
        {
            return 1f;
        }

        #endregion
    }

    public class VehicleSpawnPriorityController : SpawnMessagePriorityController
    {
        #region NPriorityController
        protected override bool IsAvaibleToSend(ClientId client)
        { 
            if (!AvatarManager.Instance.ServerOnlyAvatarList.ContainsKey(client))
            {
                return false;
            }

            // Clients that have an avatar still need a positive priority from the inherited
            // calculation.
            return GetPriorityForPlayer(client) > 0;
        }
        #endregion
    }
}
