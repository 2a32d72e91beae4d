/*
 * Message from the server naming the location each client should load.
 */
namespace TelraRio.Network
{
  public class OnSceneLoadState : IEncodable
  {
    public Locations Location;
  }
}
