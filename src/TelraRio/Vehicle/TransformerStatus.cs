/*
 * The forms a Transformer can take: Robot, Character or Vehicle.
 */
namespace TelraRio.Vehicle
{
    public enum TransformerStatus
    {
        Robot,
        Character,
        Vehicle
    }
}
