namespace Assets.Network.DataServer
{
    /// <summary>
    /// Sent by name as the login "type".
    /// </summary>
    public enum DataServerLoginType
    {
        GooglePlay,
        Token,
        Tester,
        Robot
    }
}
