namespace TelraRio.Network
{
    /// <summary>
    /// Spawns a player's avatar on a client; IslocalAvatar marks the copy sent to its owner.
    /// </summary>
    public class SpawnAvatarState : SpawnMessage
    {
        public string NickName = string.Empty;
        public bool IslocalAvatar;
        public int ChracterItemId;
        public int SkinItemId;
        /// <summary>
        /// The owner's Client (its ConnectionId), so a client drops the avatar when that Client goes.
        /// </summary>
        public ushort ConnectionId;
    }
}
