/*
 * Names enemy ragdoll states; Ragdolled is the only value.
 */
namespace TelraRio.Enemy
{
    public enum RagdollState
    {
        Ragdolled
    }
}
