/*
 * Names the NPC kinds, with None as the default value.
 */
namespace TelraRio
{
    public enum NPCList
    {
        None,
        Pedestrian,
        Soldier
    }
}
