/*
 * Encodes 255 AbilityState values through DataEncoder and decodes each one from the same buffer.
 * The test checks that reading consumed exactly as many bits as writing and that Id, Increment and
 * IsUse match. AbilityNormolizedTime only has to come back within 0.1 of the value sent.
 */
using Assets.Network.BitUtils;
using TelraRio.Network;
using UnityEngine;

namespace UnitTest
{
    [IntegrationTest.DynamicTest("Game")]
    [IntegrationTest.Timeout(1)]
    [IntegrationTest.SucceedWithAssertions]
    public class AbilityStateEncodingAdapterTest : MonoBehaviour
    {
        private const float AbilityNormolizedTimeMaxError = 0.1f;

        private void Start()
        {
            var state = new AbilityState();
            var newState = new AbilityState();
            for (int i = 0; i < 255; i++)
            {
                state.Increment = (byte)i;
                state.Id = (ushort)i;
                // True on even i and false on odd i, so both IsUse values go through the encoder.
                state.IsUse = i % 2 == 0;
                // This is the float overload, so the time can be any value in 0.1..0.9, which
                // keeps it away from the 0 and 1 ends.
                state.AbilityNormolizedTime = Random.Range(AbilityNormolizedTimeMaxError, 0.9f);

                var bitBuffer = new BitBuffer();
                DataEncoder.Instance.WriteTo(bitBuffer, state);

                // The offset after writing is the encoded size in bits. Comparing it with the
                // offset after reading catches a reader and writer that disagree on field widths.
                int writtenBits = bitBuffer.GetOffset();

                bitBuffer.ResetOffset();
                newState = (AbilityState)DataEncoder.Instance.ReadFrom(bitBuffer);

                int readBits = bitBuffer.GetOffset();

                IntegrationTest.Assert(writtenBits == readBits,
                    string.Format("writed({0}) and read({1}) size not equal!", writtenBits, readBits));

                IntegrationTest.Assert(state.Id == newState.Id, string.Format("Id not decoded"));
                IntegrationTest.Assert(state.Increment == newState.Increment, string.Format("Increment not decoded"));
                IntegrationTest.Assert(state.IsUse == newState.IsUse, string.Format("IsUse not decoded"));

                IntegrationTest.Assert(Mathf.Abs(state.AbilityNormolizedTime - newState.AbilityNormolizedTime) < AbilityNormolizedTimeMaxError,
                    string.Format("IsUse not decoded"));
            }
            IntegrationTest.Pass(gameObject);
        }
    }
}
