/*
 * Network message carrying the player's version, token, Google id and bundle strings.
 */
using TelraRio.Network;

public class PlayerRegisterState : IEncodable
{
    public string Version;
    public string Token;
    public string GoogleId;
    public string Bundle;
}
