/*
 * Round-trips 255 ChatMessageState values through DataEncoder, each carrying a random message of
 * ChatManager.MaxCountLetters characters. The test checks that decoding reads exactly the bits
 * that were written. It also checks that the text, PlayerId and Increment come back unchanged.
 */
using Assets.Network.BitUtils;
using TelraRio;
using TelraRio.Network;
using UnityEngine;

namespace UnitTest
{
    [IntegrationTest.DynamicTest("Game")]
    [IntegrationTest.Timeout(1)]
    [IntegrationTest.SucceedWithAssertions]
    public class ChatStateEncodingTest : MonoBehaviour
    {
        private void Start()
        {
            var state = new ChatMessageState();
            var newState = new ChatMessageState();
            for (int i = 0; i < 255; i++)
            {
                state.PlayerId = (ushort)i;
                // Every message is the full MaxCountLetters long, so the string path is exercised
                // at that length and never with short or empty text.
                state.MessageText = TextUtils.RandomString(ChatManager.MaxCountLetters);
                state.Increment = (byte)i;

                var bitBuffer = new BitBuffer();
                DataEncoder.Instance.WriteTo(bitBuffer, state);

                int writtenBits = bitBuffer.GetOffset();

                bitBuffer.ResetOffset();
                newState = (ChatMessageState)DataEncoder.Instance.ReadFrom(bitBuffer);

                // This must equal the offset after WriteTo. A difference means some field was read
                // with a different width than it was written with.
                int readBits = bitBuffer.GetOffset();

                IntegrationTest.Assert(writtenBits == readBits,
                    string.Format("writed({0}) and read({1}) size not equal!", writtenBits, readBits));

                IntegrationTest.Assert(state.MessageText == newState.MessageText, string.Format("NickName not decoded: {0}", state.MessageText));
                IntegrationTest.Assert(state.PlayerId == newState.PlayerId, string.Format("PlayerId not decoded"));
                IntegrationTest.Assert(state.Increment == newState.Increment, string.Format("Increment not decoded"));
            }
            IntegrationTest.Pass(gameObject);
        }
    }
}
