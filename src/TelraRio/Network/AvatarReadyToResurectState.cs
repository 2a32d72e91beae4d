/*
 * Two encodable payloads: one carries an Id with character, skin and spawn point item ids, the
 * other a nickname with character and skin item ids.
 */
namespace TelraRio.Network
{
    public class AvatarReadyToResurectState : IEncodable
    {
        public ushort Id;
        public int CharacterItemId;
        public int SkinItemId;
        public int SpawnPointId;
    }

    public class AvatarRegisterState : IEncodable
    {
        public string NickName;
        public int CharacterItemId;
        public int SkinItemId;
    }
}
