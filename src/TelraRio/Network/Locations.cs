namespace TelraRio.Network
{
    /// <summary>
    /// Arena locations; each name is the name of its scene. Values run 0..N-1 without gaps.
    /// </summary>
    public enum Locations
    {
        None,
        Location1,
        Location2
    }
}
