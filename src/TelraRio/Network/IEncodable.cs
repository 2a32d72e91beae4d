namespace TelraRio.Network
{
    /// <summary>
    /// A state that an encoding adapter can write to bits and read back.
    /// </summary>
    public interface IEncodable
    {
    }
}
