// Stand-in for UNet's MessageBase (a message that writes and reads itself) and the engine's own message ids.
namespace UnityEngine.Networking
{
    public abstract class MessageBase
    {
        public virtual void Deserialize(NetworkReader reader)
        {
        }

        public virtual void Serialize(NetworkWriter writer)
        {
        }
    }

    // The engine's own messages (spawn, owner, destroy, add player) carry one number.
    internal class SystemMessage : MessageBase
    {
        public uint value;

        public override void Deserialize(NetworkReader reader)
        {
            value = reader.ReadUInt32();
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(value);
        }
    }

    internal static class MsgType
    {
        public const short ObjectDestroy = 1;
        public const short ObjectSpawn = 3;
        public const short Owner = 4;
        public const short Connect = 32;
        public const short Disconnect = 33;
        public const short AddPlayer = 37;
    }
}
