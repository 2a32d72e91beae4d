/*
 * Reuses SpawnMessagePriorityController unchanged under a separate type name.
 */
namespace TelraRio.Network
{
    public class NPCSpawnPriorityController : SpawnMessagePriorityController
    { 
    }
}
