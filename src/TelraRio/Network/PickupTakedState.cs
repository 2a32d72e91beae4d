/*
 * Message that the pickup with TakedPickupID was taken by PickerID.
 */
namespace TelraRio.Network
{
  public class PickupTakedState : IEncodable
  {
    public ushort TakedPickupID;
    public ushort PickerID;
  }
}
