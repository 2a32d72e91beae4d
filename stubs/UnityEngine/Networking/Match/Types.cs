// Stand-in for UNet's UnityEngine.Networking.Types: ids of matches and of the peers in them.
namespace UnityEngine.Networking.Types
{
    public enum NetworkID : ulong
    {
        Invalid = ulong.MaxValue
    }

    public enum NodeID : ushort
    {
        Invalid = 0
    }
}
