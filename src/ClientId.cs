using TelraRio.Network;

/// <summary>
/// Logical player handle around the UNet Client object. Ids made from the same Client are equal,
/// and the identity stays the same when Reconnect moves the id to a new Client.
/// </summary>
public class ClientId
{
    private readonly Client key;

    public Client UnityClient { get; private set; }
    public string Id { get; private set; }
    public string Token { get; private set; }

    public bool isLocalPlayer
    {
        get { return UnityClient != null && UnityClient.isLocalPlayer; }
    }

    public ClientId(Client client)
    {
        key = client;
        UnityClient = client;
    }

    public ClientId(Client client, string id, string token) : this(client)
    {
        Id = id;
        Token = token;
    }

    public void Reconnect(Client newClient, string newToken)
    {
        UnityClient = newClient;
        Token = newToken;
    }

    public void SendMessageToServer(IEncodable message, Channel channel)
    {
        UnityClient.SendMessageToServer(message, channel);
    }

    public void SendMessageToClient(IEncodable message, Channel channel)
    {
        UnityClient.SendMessageToClient(message, channel);
    }

    public override bool Equals(object obj)
    {
        var other = obj as ClientId;
        return !ReferenceEquals(other, null) && ReferenceEquals(key, other.key);
    }

    public override int GetHashCode()
    {
        return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(key);
    }

    public static bool operator ==(ClientId a, ClientId b)
    {
        return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
    }

    public static bool operator !=(ClientId a, ClientId b)
    {
        return !(a == b);
    }
}
