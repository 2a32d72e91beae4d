// Stand-in for UNet's MatchInfo: a created or joined match, with the host's address and port.
using UnityEngine.Networking.Types;

namespace UnityEngine.Networking.Match
{
    public class MatchInfo
    {
        public string address { get; internal set; }
        public int port { get; internal set; }
        public NetworkID networkId { get; internal set; }
        public NodeID nodeId { get; internal set; }
    }
}
