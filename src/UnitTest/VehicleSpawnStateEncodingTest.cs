/*
 * Round-trips VehicleSpawnState values through the VehicleSpawnStateEncodingAdapter found in the
 * scene, for three fixed cases and 50 random ones, and compares each field after decoding. Unlike
 * the other vehicle tests, Test here does not compare the bit counts of the write and the read.
 */
using Assets.Network.BitUtils;
using TelraRio.Network;
using TelraRio.Vehicle;
using UnityEngine;

namespace UnitTest
{
	[IntegrationTest.DynamicTest("Game")]
	[IntegrationTest.Timeout(2)]
	[IntegrationTest.SucceedWithAssertions]
	[IntegrationTest.Ignore]
	public class VehicleSpawnStateEncodingTest : MonoBehaviour
	{
		/// <summary>
		/// Set in Start by FindObjectOfType, which yields null if no adapter is present in the
		/// scene.
		/// </summary>
		private VehicleSpawnStateEncodingAdapter encodingAdapter;

		void Start()
		{
			encodingAdapter = FindObjectOfType<VehicleSpawnStateEncodingAdapter>();

			// Edge cases: the None type with material index -1 and zero IDs, then the adapter's
			// default, then high values with dummy driver index 31.
			var testedStates = new VehicleSpawnState[] 
			{
				new VehicleSpawnState()
				{
					Id = 0,
					VehicleType = VehicleList.None,
					VehicleMaterialIndex = -1,
					DummyDriverIndex = 0,
					DriverId = 0
				},
				encodingAdapter.GetDefaultStateEntity() as VehicleSpawnState,
				new VehicleSpawnState()
				{
					Id = 255,
					VehicleType = VehicleList.PoliceJeep,
					VehicleMaterialIndex = 5,
					DummyDriverIndex = 31,
					DriverId = 255
				}
			};

			foreach (var state in testedStates)
			{
				Test(state);
			}

			for (int i = 0; i < 50; i++)
			{
				// The int upper bounds are exclusive, giving type 0..24, material index -1..6,
				// dummy driver 0..31 and IDs 0..255.
				var state = new VehicleSpawnState()
				{
					Id = (ushort)Random.Range(0, 256),
					VehicleType = (VehicleList)Random.Range(0, 25),
					VehicleMaterialIndex = Random.Range(-1, 7),
					DummyDriverIndex = (ushort)Random.Range(0, 32),
					DriverId = (ushort)Random.Range(0, 256)
				};

				Test(state);
			}

			IntegrationTest.Pass(gameObject);
		}

		private void Test(VehicleSpawnState testedState)
		{
			var writeBuffer = new Assets.Network.BitUtils.BitBuffer();
			encodingAdapter.WriteTo(writeBuffer, testedState);
			// Rewinding makes ReadFrom start where WriteTo began.
			writeBuffer.ResetOffset();

			var returnedState = encodingAdapter.ReadFrom(writeBuffer) as VehicleSpawnState;

			UnitTestHelper.DecodeAssert(testedState.Id, returnedState.Id, 1.0f, "ID");
			UnitTestHelper.DecodeAssert((int)testedState.VehicleType, (int)returnedState.VehicleType, 1.0f, "Vehicle type");
			UnitTestHelper.DecodeAssert(testedState.VehicleMaterialIndex, returnedState.VehicleMaterialIndex, 1.0f, "Material index");
			UnitTestHelper.DecodeAssert(testedState.DummyDriverIndex, returnedState.DummyDriverIndex, 1.0f, "Dummy driver index");
			UnitTestHelper.DecodeAssert(testedState.DriverId, returnedState.DriverId, 1.0f, "Driver ID");
		}
	}
}
