namespace TelraRio.Vehicle
{
    /// <summary>
    /// Sent in 5 bits, so values stay within 0..31.
    /// </summary>
    public enum VehicleList
    {
        None,
        PoliceJeep
    }
}
