namespace Assets.Network.DataServer
{
    /// <summary>
    /// The data server's "code" field (sent as a name or a number). Ok is not the default value,
    /// so a reply that failed to parse is not taken for success.
    /// </summary>
    public enum DSResponseCode
    {
        ConnectionError,
        NoDataServerError,
        Ok
    }
}
