/*
 * Chat message from one player, with a byte Increment and the text.
 */
namespace TelraRio.Network
{
  public class ChatMessageState : IEncodable
  {
    public ushort PlayerId;
    public byte Increment;
    public string MessageText;
  }
}
