/*
 * Ping message in which any two pings are comparable. The one with the larger IncrementalIndicator
 * is newer, and equal values count as not newer.
 */
namespace TelraRio.Network
{
  public class NStatePing : IActualizable, IEncodable
  {
    public int IncrementalIndicator;
    public float ServerTimeIncrement;

    public bool IsComparableWith(IActualizable other)
    {
      return other is NStatePing;
    }

    public bool IsMoreActualThan(IActualizable other)
    {
      if (!IsComparableWith(other))
        return false;

      NStatePing otherPing = (NStatePing)other;

      return IncrementalIndicator > otherPing.IncrementalIndicator;
    }
  }
}
