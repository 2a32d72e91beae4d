/*
 * Checks that a ConfirmMessageEncodingAdapter found in the scene round-trips ConfirmMessage
 * values. It first tests three fixed samples: all zeros, the adapter's default state, and
 * TargetAdapterId 31 with ObjectId 255. Fifty random samples follow. Test encodes each sample with
 * the adapter, rewinds, decodes with the same adapter, then compares bit counts and both fields.
 */
using Assets.Network.BitUtils;
using TelraRio.Network;
using UnityEngine;

namespace UnitTest
{
    [IntegrationTest.DynamicTest("Game")]
    [IntegrationTest.Timeout(2)]
    [IntegrationTest.SucceedWithAssertions]
    public class ConfirmMessageEncodingTest : MonoBehaviour
    {
        private ConfirmMessageEncodingAdapter encodingAdapter;

        private void Start()
        {
            // FindObjectOfType returns null when no active instance exists, so the scene has to
            // contain the adapter or the first Test call throws.
            encodingAdapter = FindObjectOfType<ConfirmMessageEncodingAdapter>();

            var stateSamples = new ConfirmMessage[3];

            stateSamples[0] = new ConfirmMessage()
            {
                TargetAdapterId = 0,
                ObjectId = 0
            };

            stateSamples[1] = encodingAdapter.GetDefaultStateEntity() as ConfirmMessage;

            stateSamples[2] = new ConfirmMessage()
            {
                TargetAdapterId = 31,
                ObjectId = 255
            };

            foreach (var sample in stateSamples)
                Test(sample);

            for (int i = 0; i < 50; i++)
            {
                var state = new ConfirmMessage()
                {
                    TargetAdapterId = (byte) UnityEngine.Random.Range(0, (int)Mathf.Pow(2, 5)),
                    ObjectId = (ushort) UnityEngine.Random.Range(0, (int) Mathf.Pow(2, 8))
                };
                Test(state);
            }

            IntegrationTest.Pass(gameObject);
        }

        private void Test(ConfirmMessage state)
        {
            var bitBuffer = new BitBuffer();

            encodingAdapter.WriteTo(bitBuffer, state);
            int writtenBits = bitBuffer.GetOffset();
            bitBuffer.ResetOffset();
            // Decodes through the adapter directly rather than through DataEncoder.Instance. The
            // as-cast yields null if the adapter returns another type.
            var decoded = encodingAdapter.ReadFrom(bitBuffer) as ConfirmMessage;
            int readBits = bitBuffer.GetOffset();

            UnitTestHelper.AssertFormat(writtenBits == readBits , string.Format("read({0}) and writed({1}) not equal", readBits, writtenBits));

            UnitTestHelper.DecodeAssert(state.TargetAdapterId, decoded.TargetAdapterId, 1, "Target Adapter ID");

            UnitTestHelper.DecodeAssert(state.ObjectId, decoded.ObjectId, 1, "Object ID");
        }
    }
}
