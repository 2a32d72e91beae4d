/*
 * Kill message with the KillerId, the FragId and whether it was a headshot.
 */
namespace TelraRio.Network
{
  public class FragState : IEncodable
  {
    public ushort KillerId;
    public ushort FragId;
    public bool IsHeadShot;
  }
}
