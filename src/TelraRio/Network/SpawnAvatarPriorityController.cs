/*
 * Forces avatar spawn messages to clients that have a server-side avatar until each has confirmed
 * once; after a client's first confirmation, the base controller decides. ClearConfirm forgets
 * that confirmation, so the spawn is forced again.
 */
using System.Collections.Generic;

namespace TelraRio.Network
{
    public class SpawnAvatarPriorityController : SpawnMessagePriorityController
    {
        /// <summary>
        /// Clients that have confirmed at least once; the Contains check on add keeps each client
        /// in it only once.
        /// </summary>
        private readonly List<ClientId> firstSpawnStateConfirms = new List<ClientId>();

        #region NPriorityController

        public override void OnConfirmRecievedAction(ClientId client)
        {
            base.OnConfirmRecievedAction(client);

            if (!firstSpawnStateConfirms.Contains(client))
            {
                firstSpawnStateConfirms.Add(client);
            }
        }

        protected override bool IsAvaibleToSend(ClientId client)
        {
            if (AvatarManager.Instance.ServerOnlyAvatarList.ContainsKey(client) && !firstSpawnStateConfirms.Contains(client))
            {
                return true;
            }
            return base.IsAvaibleToSend(client);
        }

        public override void ClearConfirm(ClientId client)
        {
            base.ClearConfirm(client);
            if (firstSpawnStateConfirms.Contains(client))
            {
                firstSpawnStateConfirms.Remove(client);
            }
        }
        #endregion
    }
}
