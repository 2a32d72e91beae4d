/*
 * Round-trips 250 randomized NPCState values through DataEncoder.Instance, using a fresh BitBuffer
 * for each. It asserts that Id and Increment decode exactly, that position is within 0.5 units,
 * and that rotation is within about 0.069 degrees. The input is built with a controller type that
 * is then overwritten with a random one, which the asserts do not compare.
 */
using UnityEngine;
using System;

namespace UnitTest
{
	[IntegrationTest.DynamicTestAttribute ("Game")]
	[IntegrationTest.SucceedWithAssertions]
	[IntegrationTest.TimeoutAttribute (5f)]
	[IntegrationTest.IgnoreAttribute]
	public class NPCStateEncodingTest : MonoBehaviour
	{
		private const float PositionMaxError = 0.5f;
		/// <summary>
		/// Scaled by the square root of 3 in the rotation check, giving about 0.0693 degrees.
		/// </summary>
		private const float RotationMaxError = 0.04f;

		public NPCStateEncodingTest ()
		{
		}

		private void Start ()
		{
			for (int i = 0; i < 250; i++) {
				NPCState state = new NPCState ();
				state.Id = (ushort)(i);
				state.Increment = (byte)i;
				state.Position = new Vector3 {
					x = UnityEngine.Random.Range (-500, 500),
					y = UnityEngine.Random.Range (-100, 100),
					z = UnityEngine.Random.Range (-500, 500)
				};
				state.Rotation = UnityEngine.Random.rotation;
				state.Input = new TelraRio.Enemy.NPCInput(TelraRio.Enemy.BaseNPC.NPCControllerType.Simple);
				// Range(-1, 4) yields -1..3, so this also sets the value -1 through the cast.
				state.Input.ControllerType = (TelraRio.Enemy.BaseNPC.NPCControllerType)UnityEngine.Random.Range(-1, 4);


				Assets.Network.BitUtils.BitBuffer buffer = new Assets.Network.BitUtils.BitBuffer ();
				TelraRio.Network.DataEncoder.Instance.WriteTo (buffer, state);

				buffer.ResetOffset ();
				NPCState readed = (NPCState)(TelraRio.Network.DataEncoder.Instance.ReadFrom (buffer));

				// Assert

				IntegrationTest.Assert (state.Id == readed.Id, "Id not decoded");
				IntegrationTest.Assert (state.Increment == readed.Increment, "Increment not decoded");
				IntegrationTest.Assert (Vector3.Distance (state.Position, readed.Position) < PositionMaxError, "Position not decoded");
				// Example: sqrt(3) * 0.04 = 0.0693, so the decoded rotation must be within about
				// 0.07 degrees.
				IntegrationTest.Assert (Quaternion.Angle (state.Rotation, readed.Rotation) < Mathf.Sqrt(3f) * RotationMaxError, "Rotation not decoded");
			}

			IntegrationTest.Pass (gameObject);
		}
	}
}
