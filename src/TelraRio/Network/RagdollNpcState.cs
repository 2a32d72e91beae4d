using TelraRio.Weapon;

namespace TelraRio.Network
{
  /// <summary>
  /// Ragdoll NPC snapshot; these methods hide the NPCState ones, so the compiler warns about
  /// hiding.
  /// </summary>
  public class RagdollNpcState : NPCState, IActualizable
  {
    public bool IsComparableWith(IActualizable other)
    {
      RagdollNpcState otherEntity = other as RagdollNpcState;
      return otherEntity != null && Id == otherEntity.Id;
    }

    /// <summary>
    /// Newer only for another ragdoll state with the same Id and a newer Increment, across the byte's wrap.
    /// </summary>
    public bool IsMoreActualThan(IActualizable other)
    {
      if (!IsComparableWith(other))
      {
        return false;
      }
      RagdollNpcState otherEntity = other as RagdollNpcState;

      return otherEntity != null && BaseNStateProcessor.CheckIncrement(Increment, otherEntity.Increment);
    }
  }
}
