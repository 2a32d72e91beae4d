/*
 * Round-trips AvatarVehicleState values for i from 0 to 254 through DataEncoder.Instance and a
 * fresh BitBuffer, writing, rewinding and reading back. It then asserts that Id, Increment and
 * GetInToCar decode unchanged. GetInToCar comes from a short list of values, indexed so that the
 * first iteration uses the first entry and all later ones use the last.
 */
using System.Collections.Generic;
using UnityEngine;

[IntegrationTest.DynamicTestAttribute("Game")]
[IntegrationTest.SucceedWithAssertions]
[IntegrationTest.TimeoutAttribute(5f)]
[IntegrationTest.IgnoreAttribute]
public class AvatarVehicleStateEncodingTest : MonoBehaviour
{
	#region Members

	/// <summary>
	/// Values fed to GetInToCar; Start fills it before the loop, so it is empty until then.
	/// </summary>
	List<bool> criticalValuesGetInToCar = new List<bool>();

	#endregion

	#region Monobehaviour Methods

	public void Start()
	{
		#region Act

		criticalValuesGetInToCar.Add(true);
		criticalValuesGetInToCar.Add(false);

		for (int i = 0; i < byte.MaxValue; i++)
		{
			TelraRio.Network.AvatarVehicleState state = new TelraRio.Network.AvatarVehicleState();
			state.Id = (ushort)(i);
			state.VehicleId = (ushort)(i);
			state.Increment = (byte)i;
			// Clamping the index to 0..Count-1 gives true for i = 0 and false for every i from 1
			// up.
			state.GetInToCar = criticalValuesGetInToCar[Mathf.Clamp(i, 0, criticalValuesGetInToCar.Count - 1)];

			Assets.Network.BitUtils.BitBuffer buffer = new Assets.Network.BitUtils.BitBuffer();
			TelraRio.Network.DataEncoder.Instance.WriteTo(buffer, state);

			// Reset buffer
			buffer.ResetOffset();

			// Reads from the start, because the offset was reset right after writing.
			TelraRio.Network.AvatarVehicleState readed = (TelraRio.Network.AvatarVehicleState)TelraRio.Network.DataEncoder.Instance.ReadFrom(buffer);

			// Assert

			IntegrationTest.Assert(state.Id == readed.Id, "Id not decoded");
			IntegrationTest.Assert(state.Increment == readed.Increment, "Increment not decoded");
			IntegrationTest.Assert(state.GetInToCar == readed.GetInToCar, "Increment not decoded");
		}

		IntegrationTest.Pass(gameObject);

		#endregion
	}

	#endregion
}
