/*
 * Round-trips 255 SpawnAvatarState values through DataEncoder. Decoding must read the same number
 * of bits that encoding wrote. It must also return identical Id, ChracterItemId, IslocalAvatar and
 * NickName values.
 */
using Assets.Network.BitUtils;
using TelraRio;
using TelraRio.Character;
using TelraRio.Network;
using UnityEngine;

namespace UnitTest
{
    [IntegrationTest.DynamicTest("Game")]
    [IntegrationTest.SucceedWithAssertions]
    [IntegrationTest.Timeout(1)]
    public class AvatarSpawnStateEncodingTest : MonoBehaviour
    {
        public AvatarSpawnStateEncodingTest()
        {

        }

        private void Start()
        {
            var state = new SpawnAvatarState();
            var newState = new SpawnAvatarState();

            var characterTypes = (TelraRio.Character.CharacterType[])System.Enum.GetValues(typeof(CharacterType));

            for (int i = 0; i < 255; i++)
            {
                state.Id = (ushort)i;
                // Clamped to 0..63. From i = 63 onward every pass sends 63, so the top of that
                // range is encoded many times.
                state.ChracterItemId = Mathf.Clamp(i, 0, 63);
                state.IslocalAvatar = i % 2 == 0;
                // Each nickname is generated at PlayerAccountInfoManager.MaxCountLetters
                // characters, and the decoded string must be exactly equal to it.
                state.NickName = TextUtils.RandomString(PlayerAccountInfoManager.MaxCountLetters);

                var bitBuffer = new BitBuffer();
                DataEncoder.Instance.WriteTo(bitBuffer, state);

                int writtenBits = bitBuffer.GetOffset();

                bitBuffer.ResetOffset();
                newState = (SpawnAvatarState)DataEncoder.Instance.ReadFrom(bitBuffer);

                int readBits = bitBuffer.GetOffset();

                IntegrationTest.Assert(writtenBits == readBits, string.Format("writed({0}) and read({1}) size not equal!", writtenBits, readBits));

                IntegrationTest.Assert(state.Id == newState.Id, string.Format("Id not decoded"));
                IntegrationTest.Assert(state.ChracterItemId == newState.ChracterItemId, string.Format("ChracterItemId not decoded"));
                IntegrationTest.Assert(state.IslocalAvatar == newState.IslocalAvatar, string.Format("IslocalAvatar not decoded"));
                IntegrationTest.Assert(state.NickName == newState.NickName, string.Format("NickName not decoded: {0}", state.NickName));
            }
            IntegrationTest.Pass(gameObject);
        }
    }
}
