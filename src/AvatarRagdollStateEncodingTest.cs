/*
 * Round-trips 250 randomized AvatarRagdollState values through DataEncoder.Instance, writing each
 * into a fresh BitBuffer, rewinding it and reading it back. It checks that reading consumes
 * exactly as much buffer as writing produced. It checks that each field survives: Id, Increment
 * and WakeUp must match exactly, and position and rotation may differ within small tolerances. The
 * whole check runs synchronously in Start, and the test object is passed at the end.
 */
using UnityEngine;
using System;

[IntegrationTest.DynamicTestAttribute("Game")]
[IntegrationTest.SucceedWithAssertions]
[IntegrationTest.TimeoutAttribute(5f)]
[IntegrationTest.IgnoreAttribute]
public class AvatarRagdollStateEncodingTest : MonoBehaviour
{
	/// <summary>
	/// Largest Vector3.Distance accepted between the original and decoded position, so the position
	/// encoding may lose up to this much.
	/// </summary>
	private const float PositionMaxError = 0.5f;
	/// <summary>
	/// Largest Quaternion.Angle, in degrees, accepted between the original and decoded rotation.
	/// </summary>
	private const float RotationMaxError = 1.5f;

	private void Start()
	{
		for (int i = 0; i < 250; i++) {
			AvatarRagdollState state = new AvatarRagdollState();
			// i stays within 0..249, so neither the ushort nor the byte cast wraps.
			state.Id = (ushort)(i);
			state.Increment = (byte)i;
			// Integer Random.Range excludes its maximum, so this draws -100..99 and is true for
			// 100 of the 200 values, about half.
			state.WakeUp = UnityEngine.Random.Range(-100, 100) < 0;
			state.Position = new Vector3 {
				x = UnityEngine.Random.Range(-500, 500),
				y = UnityEngine.Random.Range(-100, 100),
				z = UnityEngine.Random.Range(-500, 500)
			};
			state.Rotation = UnityEngine.Random.rotation;

			Assets.Network.BitUtils.BitBuffer buffer = new Assets.Network.BitUtils.BitBuffer();
			TelraRio.Network.DataEncoder.Instance.WriteTo(buffer, state);
			// The offset after writing is the encoded length, compared below with what the reader
			// consumes.
			int writed = buffer.GetOffset();

			// Rewinds so ReadFrom starts where WriteTo began, and so its end offset is comparable
			// with the written length.
			buffer.ResetOffset();
			// ReadFrom is given only the buffer, and its result is cast back to the written type.
			AvatarRagdollState readed = (AvatarRagdollState)TelraRio.Network.DataEncoder.Instance.ReadFrom(buffer);
			int read = buffer.GetOffset();
			// Equal offsets show the decoder read exactly the data the encoder wrote, no more and
			// no less.
			IntegrationTest.Assert(writed == read, string.Format("writed({0}) and read({1}) size not equal!", writed, read));

			IntegrationTest.Assert(state.Id == readed.Id, "Id not decoded");
			IntegrationTest.Assert(state.Id == readed.Id, "Id not decoded");
			IntegrationTest.Assert(state.Increment == readed.Increment, "Increment not decoded");
			IntegrationTest.Assert(Vector3.Distance(state.Position, readed.Position) < PositionMaxError, "Position not decoded");
			IntegrationTest.Assert(Quaternion.Angle(state.Rotation, readed.Rotation) < RotationMaxError, "Rotation not decoded");
			IntegrationTest.Assert(state.WakeUp == readed.WakeUp, "WakeUp not decoded");
		}
			
		IntegrationTest.Pass(gameObject);
	}
}
