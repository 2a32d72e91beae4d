/*
 * Kinds of tracer a shot can have, None being the default value.
 */
namespace TelraRio.Network.Shooting
{
    public enum TracerType
    {
        None,
        SimpleBullet,
        LongRedLaser,
        Turret
    }
}
