/*
 * Round-trips 250 randomized RagdollNpcState values through DataEncoder.Instance, using a fresh
 * BitBuffer for each. It asserts that Id, Increment and the input's RagdollIsUp flag decode
 * exactly. Position must be within 0.5 units, and rotation within sqrt(3) * 0.04, about 0.069
 * degrees. Each state gets an NPCInput of the Ragdoll controller type before its flag is set.
 */
using UnityEngine;
using System;

namespace UnitTest {
	[IntegrationTest.DynamicTestAttribute("Game")]
	[IntegrationTest.SucceedWithAssertions]
	[IntegrationTest.TimeoutAttribute(5f)]
	[IntegrationTest.IgnoreAttribute]
	public class RagdollNPCStateEncodingTest : MonoBehaviour
	{
		private const float PositionMaxError = 0.5f;
		private const float RotationMaxError = 0.04f;

		public void Start()
		{
			for (int i = 0; i < 250; i++) {
				TelraRio.Network.RagdollNpcState state = new TelraRio.Network.RagdollNpcState();
				// Input is assigned first, because the next lines write RagdollIsUp through it.
				state.Input = new TelraRio.Enemy.NPCInput(TelraRio.Enemy.BaseNPC.NPCControllerType.Ragdoll);
				state.Id = (ushort)(i);
				state.Increment = (byte)i;
				// Draws from -100..99, so this is true for half the possible values.
				state.Input.RagdollIsUp = UnityEngine.Random.Range(-100, 100) < 0;
				state.Position = new Vector3 {
					x = UnityEngine.Random.Range(-500, 500),
					y = UnityEngine.Random.Range(-100, 100),
					z = UnityEngine.Random.Range(-500, 500)
				};
				state.Rotation = UnityEngine.Random.rotation;


				Assets.Network.BitUtils.BitBuffer buffer = new Assets.Network.BitUtils.BitBuffer();
				TelraRio.Network.DataEncoder.Instance.WriteTo(buffer, state);

				buffer.ResetOffset();
				// Decodes from the start of the same buffer after the rewind.
				var readed = (TelraRio.Network.RagdollNpcState)(TelraRio.Network.DataEncoder.Instance.ReadFrom(buffer));

				// Assert

				IntegrationTest.Assert(state.Id == readed.Id, "Id not decoded");
				IntegrationTest.Assert(state.Increment == readed.Increment, "Increment not decoded");
				IntegrationTest.Assert(Vector3.Distance(state.Position, readed.Position) < PositionMaxError, "Position not decoded");
				// Example: 1.732 * 0.04 gives a limit of about 0.0693 degrees.
				IntegrationTest.Assert(Quaternion.Angle(state.Rotation, readed.Rotation) < Mathf.Sqrt(3f) * RotationMaxError, "Rotation not decoded");
				// The flag is read through the decoded Input, so the decoder must produce a
				// non-null Input for this check.
				IntegrationTest.Assert(state.Input.RagdollIsUp == readed.Input.RagdollIsUp, "WakeUp not decoded");
			}

			IntegrationTest.Pass(gameObject);
		}
	}
}
