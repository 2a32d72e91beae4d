/*
 * Checks that, for each listed IEncodable type, its registered adapter writes exactly as much to a
 * BitBuffer as DataEncoder.GetEncodedSize reports for that type. A default-built instance of each
 * type is written with its adapter from DataEncoder.Instance.Adapters, which is looked up by
 * runtime type. One shared buffer is rewound before each write, so the end offset measures just
 * that encoding. A mismatch fails with a message naming the type.
 */
using System.Collections.Generic;
using UnityEngine;

namespace UnitTest
{
	[IntegrationTest.DynamicTestAttribute("Game")]
	[IntegrationTest.SucceedWithAssertions]
	[IntegrationTest.TimeoutAttribute(2.0f)]
	public class EncodingSizesTest : MonoBehaviour
	{
		#region Monobehaviour Methods

		private void Start()
		{
			#region Arrange

			TelraRio.Network.DataEncoder encoder = TelraRio.Network.DataEncoder.Instance;
			// Each entry is mostly default-valued; the two character states get a CharacterInput
			// instance, and the ping's IncrementalIndicator is set to zero.
			List<TelraRio.Network.IEncodable> TestEncodableList = new List<TelraRio.Network.IEncodable>(
				new TelraRio.Network.IEncodable[] 
				{
					new TelraRio.Network.NStatePing(){ IncrementalIndicator = 0 } , 
					new TelraRio.Network.AvatarState(){ Input = new TelraRio.Character.CharacterInput() },
					new TelraRio.Network.Shooting.ShootMissState(),
					new TelraRio.Network.Shooting.ShootTargetState(),
					new TelraRio.Network.Shooting.ShootHitState(),
					new TelraRio.Network.CallbackCharacterState(),
					new TelraRio.Network.CharacterState(){ Input = new TelraRio.Character.CharacterInput() }
				}
			);

			// One buffer serves every type; the reset inside the loop keeps each measurement
			// independent.
			Assets.Network.BitUtils.BitBuffer buffer = new Assets.Network.BitUtils.BitBuffer();

			#endregion

			#region Act

			foreach (TelraRio.Network.IEncodable encodable in TestEncodableList) {
				TelraRio.Network.IEncodingAdapter adapter;
				// The lookup key is the runtime type, so every listed type needs an entry in
				// Adapters for the write below to run.
				TelraRio.Network.DataEncoder.Instance.Adapters.TryGetValue(encodable.GetType(), out adapter);

				buffer.ResetOffset();
				// Calling the adapter directly measures only the bytes or bits that this adapter
				// itself writes.
				adapter.WriteTo(buffer, encodable);

				// Assert

				IntegrationTest.Assert(buffer.GetOffset() == encoder.GetEncodedSize(encodable.GetType()), 
					string.Format("{0} encoded length error. Try update encoded sizes in EncodingManager.", encodable.ToString()));
			}

			#endregion

			IntegrationTest.Pass(gameObject);
		}

		#endregion
	}
}
