namespace TelraRio.Network
{
    /// <summary>
    /// A queued state that a newer state of the same entity can supersede (see NBuffer.Add).
    /// </summary>
    public interface IActualizable
    {
        bool IsComparableWith(IActualizable other);

        bool IsMoreActualThan(IActualizable other);
    }
}
