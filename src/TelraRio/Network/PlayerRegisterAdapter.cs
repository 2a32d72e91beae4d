/*
 * Sends a player's registration strings, GoogleId, Token, Version and Bundle, each limited by its
 * maximum length from PlayerAccountInfoManager. ReadFrom reads them in the same order with the
 * same limits, so both sides have to share those constants. The default state sets all four to
 * empty strings.
 */
using System;
using Assets.Network.BitUtils;

namespace TelraRio.Network
{
    public class PlayerRegisterAdapter : BaseEncodingAdapter<PlayerRegisterState>
    {
        public PlayerRegisterAdapter()
        {
        }

        public override void WriteTo(BitBuffer buffer, IEncodable encodable)
        {
            // The cast throws when a non-null encodable of another type is passed.
            var playerRegisterState = (PlayerRegisterState)encodable;

            // Each write and its matching read must use the same length constant and stay in this
            // order.
            buffer.WriteString(playerRegisterState.GoogleId, PlayerAccountInfoManager.GoogleIdMaxLength);
            buffer.WriteString(playerRegisterState.Token, PlayerAccountInfoManager.TokenMaxLength);
            buffer.WriteString(playerRegisterState.Version, PlayerAccountInfoManager.VersionMaxLength);
            buffer.WriteString(playerRegisterState.Bundle, PlayerAccountInfoManager.BundleMaxLength);
        }

        public override IEncodable ReadFrom(BitBuffer buffer)
        {
            var playerRegisterState = new PlayerRegisterState();

            playerRegisterState.GoogleId = buffer.ReadString(PlayerAccountInfoManager.GoogleIdMaxLength);
            playerRegisterState.Token = buffer.ReadString(PlayerAccountInfoManager.TokenMaxLength);
            playerRegisterState.Version = buffer.ReadString(PlayerAccountInfoManager.VersionMaxLength);
            playerRegisterState.Bundle = buffer.ReadString(PlayerAccountInfoManager.BundleMaxLength);

            return playerRegisterState;
        }

        public override byte GetAdapterId()
        {
            return AdapterId;
        }

        public override IEncodable GetDefaultStateEntity()
        {
            PlayerRegisterState playerRegisterState = new PlayerRegisterState();
            // Empty strings, not null, give every field of the default a value.
            playerRegisterState.GoogleId = string.Empty;
            playerRegisterState.Token = string.Empty;
            playerRegisterState.Version = string.Empty;
            playerRegisterState.Bundle = string.Empty;
            
            return playerRegisterState;
        }
    }
}
