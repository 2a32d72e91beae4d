/*
 * NPC state with HP. Its matching methods hide NPCState's and take over through the IActualizable
 * interface: any SmartNPCState with the same Id matches, and recency is ranked by CheckIncrement
 * on Increment.
 */
namespace TelraRio.Network
{
  public class SmartNPCState : NPCState, IActualizable
  {
    public float HP;

    public bool IsComparableWith(IActualizable other)
    {
      SmartNPCState otherEntity = other as SmartNPCState;
      return otherEntity != null && Id == otherEntity.Id;
    }

    public bool IsMoreActualThan(IActualizable other)
    {
      if (!IsComparableWith(other))
      {
        return false;
      }
      SmartNPCState otherEntity = other as SmartNPCState;
      
      return otherEntity != null && BaseNStateProcessor.CheckIncrement(Increment, otherEntity.Increment);
    }
  }
}
