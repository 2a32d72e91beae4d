/*
 * Builds the spawn message that describes a player avatar. It carries the id looked up in the
 * avatar manager, the nickname, and the chosen character and skin items. The general processor
 * flags the avatar as not local, adds the controlling client's connection id, and is current only
 * while a controlling client is set. The client-specific subclass flags the avatar as local and
 * leaves the connection id out. Both depend on Awake having cached the Player and
 * CharacterSelector components first.
 */
using TelraRio.Character;
using TelraRio.Character.CharacterController;
using TelraRio.Network;

public class SpawnAvatarStateProcessor : SpawnMessageProcessor<SpawnAvatarState>
{
    protected Player player;
    protected CharacterSelector characterSelector;

    public override ushort GetId()
    {
        // Returns 0 when there is no Player component or the player is not yet a key in NPlayers,
        // so the indexer below is never reached for a missing key.
        if (player == null || !AvatarManager.Instance.NPlayers.ContainsKey(player))
        {
            return 0;
        }

        return AvatarManager.Instance.NPlayers[player].Id;
    }

    public override bool IsActual()
    {
        return base.IsActual() && ControledClient != null;
    }

    public override IEncodable BaseGetEntity()
    {
        SpawnAvatarState state = new SpawnAvatarState
        {
            Id = GetId(),
            NickName = player.NickName,
            IslocalAvatar = false,
            ChracterItemId = characterSelector.CurrentCharacterItemId,
            SkinItemId = characterSelector.CurrentSkinItemId,
            ConnectionId = (ushort)ControledClient.UnityClient.ConnectionId
        };

        return state;
    }

    private void Awake()
    {
        player = GetComponent<Player>();
        characterSelector = GetComponent<CharacterSelector>();
    }
}

public class SpecificSpawnAvatarStateProcessor : SpawnAvatarStateProcessor
{
    public override bool IsClientSpecific()
    {
        return true;
    }

    public override IEncodable BaseGetEntity()
    {
        SpawnAvatarState state = new SpawnAvatarState
        {
            Id = GetId(),
            ChracterItemId = characterSelector.CurrentCharacterItemId,
            SkinItemId = characterSelector.CurrentSkinItemId,
            NickName = player.NickName,
            IslocalAvatar = true
        };

        return state;
    }
}
