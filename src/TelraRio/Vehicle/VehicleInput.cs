/*
 * One frame of driving input: steer, throttle and a wrapping byte number.
 */
namespace TelraRio.Vehicle
{
    public class VehicleInput
    {
        public float Steer;
        public float Throttle;
        public byte Increment;
    }
}
