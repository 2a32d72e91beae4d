// Stand-in for UNet's MatchInfoSnapshot: one entry of a match list.
using UnityEngine.Networking.Types;

namespace UnityEngine.Networking.Match
{
    public class MatchInfoSnapshot
    {
        public NetworkID networkId { get; internal set; }
        public string name { get; internal set; }
        public int maxSize { get; internal set; }
        public int currentSize { get; internal set; }
        public bool isPrivate { get; internal set; }
    }
}
