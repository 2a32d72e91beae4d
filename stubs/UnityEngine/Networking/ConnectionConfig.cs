// Stand-in for UNet's ConnectionConfig: the link settings; here only the disconnect timeout, in ms, given to LiteNetLib.
namespace UnityEngine.Networking
{
    public class ConnectionConfig
    {
        public uint DisconnectTimeout { get; set; } = 2000;
    }
}
