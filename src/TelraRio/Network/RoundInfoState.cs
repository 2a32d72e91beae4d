/*
 * Round phase, time and rewards flag. Any two RoundInfoState values are comparable, and
 * IsMoreActualThan returns true for each of them, itself included.
 */
namespace TelraRio.Network
{
  public class RoundInfoState : IActualizable, IEncodable
  {
    public RoundState roundState;
    public float roundTime;
    public bool rewardsLoadToDataServer;

    public bool IsComparableWith(IActualizable other)
    {
      RoundInfoState otherState = other as RoundInfoState;
      return (otherState != null);
    }
    public bool IsMoreActualThan(IActualizable other) { return IsComparableWith(other); }
  }
}
