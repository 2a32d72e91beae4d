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
    }
}
