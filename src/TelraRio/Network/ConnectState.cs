/*
 * Message that the player with this Id and name connected or disconnected.
 */
namespace TelraRio.Network
{
  public class ConnectState : IEncodable
  {
    public ushort Id;
    public bool IsConnect;
    public string Name;
  }
}
