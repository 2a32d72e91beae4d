namespace Assets.Network.DataServer
{
    /// <summary>
    /// A data-server request that can be run again after the connection comes back.
    /// </summary>
    public interface DSRequest
    {
        void RetryReliableRequest();
    }
}
