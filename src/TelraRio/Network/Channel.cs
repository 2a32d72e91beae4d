namespace TelraRio.Network
{
    /// <summary>
    /// Values are the UNet channel ids of NetworkManager's default config.
    /// </summary>
    public enum Channel
    {
        Reliable = 0,
        Unreliable = 1
    }
}
