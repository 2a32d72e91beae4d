/*
 * Encodes and decodes a ConnectState 255 times through DataEncoder.Instance, changing Id,
 * IsConnect and a random Name of the maximum letter count each time. It asserts equal write and
 * read offsets, then that all three fields come back unchanged. The original state object is
 * reused and overwritten on each iteration, while each pass gets a new buffer.
 */
using UnityEngine;

namespace UnitTest
{
	[IntegrationTest.DynamicTestAttribute("Game")]
	[IntegrationTest.SucceedWithAssertions]
	[IntegrationTest.TimeoutAttribute(1.0f)]
	public class ConnectStateEncodingTest : MonoBehaviour
	{
		#region Monobehaviour Methods

		private void Start()
		{
			#region Arrange

			var state = new TelraRio.Network.ConnectState();

			#endregion

			#region Act

			// This placeholder is replaced by the decoded object on every iteration.
			var readed = new TelraRio.Network.ConnectState();

			for (int i = 0; i < byte.MaxValue; i++)
			{
				state.Id = (ushort)(i);
				// Alternates true for even i and false for odd i, so both values are covered.
				state.IsConnect = i % 2 == 0;
				// Uses the full PlayerAccountInfoManager.MaxCountLetters length, so each run
				// exercises the longest name case.
				state.Name = TelraRio.TextUtils.RandomString(TelraRio.Network.PlayerAccountInfoManager.MaxCountLetters);

				Assets.Network.BitUtils.BitBuffer buffer = new Assets.Network.BitUtils.BitBuffer();
				TelraRio.Network.DataEncoder.Instance.WriteTo(buffer, state);

				int writed = buffer.GetOffset();

				// Reset buffer
				buffer.ResetOffset();

				readed = (TelraRio.Network.ConnectState)TelraRio.Network.DataEncoder.Instance.ReadFrom(buffer);
				// After the rewind, this offset is how much the decoder consumed.
				int read = buffer.GetOffset();

				// Assert readed size and offset
				IntegrationTest.Assert(writed == read, string.Format("writed({0}) and read({1}) size not equal!", writed, read));

				IntegrationTest.Assert(state.Id == readed.Id, string.Format("Id not decoded", state.Id, readed.Id));
				IntegrationTest.Assert(state.Name == readed.Name, string.Format("NickName not decoded: {0}", state.Name));
				IntegrationTest.Assert(state.IsConnect == readed.IsConnect, string.Format("IsConnect not decoded", state.IsConnect, readed.IsConnect));
			}

			#endregion

			IntegrationTest.Pass(gameObject);
		}

		#endregion
	}

}
