/*
 * Builds the spawn message for a humanoid NPC from the id that NPCNetworkManager gives the cached
 * HumanoidNPC and that NPC's name; Awake must have run before GetId or BaseGetEntity is called.
 */
using TelraRio.Enemy;
using TelraRio.GlobalComponent;
using UnityEngine;

namespace TelraRio.Network
{
    public class NPCSpawnStateProccesor : SpawnMessageProcessor<NPCSpawnState>
    {
        HumanoidNPC currentNpc;

        void Awake()
        {
            currentNpc = GetComponent<HumanoidNPC>();
        }

        public override ushort GetId()
        {
            return NPCNetworkManager.Instance.GetNpcId(currentNpc);
        }

        public override IEncodable BaseGetEntity()
        {
            NPCSpawnState state = new NPCSpawnState
            {
                Id = GetId(),
                NPCName = currentNpc.NPCName
            };

            return state;
        }
    }
}
