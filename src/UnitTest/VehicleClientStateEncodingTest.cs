/*
 * Round-trips VehicleClientState values through the VehicleClientStateEncodingAdapter found in the
 * scene, first for three fixed cases and then for 50 random ones. Test checks that reading uses as
 * many bits as writing, then compares each field.
 */
using Assets.Network.BitUtils;
using TelraRio.Network;
using TelraRio.Vehicle;
using UnityEngine;

namespace UnitTest
{
	[IntegrationTest.DynamicTest("Game")]
	[IntegrationTest.Ignore]
	[IntegrationTest.Timeout(2)]
	[IntegrationTest.SucceedWithAssertions]
	public class VehicleClientStateEncodingTest : MonoBehaviour
	{
		/// <summary>
		/// Set in Start. FindObjectOfType returns null when no such component exists in the scene,
		/// and every later call would then throw.
		/// </summary>
		private VehicleClientStateEncodingAdapter encodingAdapter;
		void Start()
		{
			encodingAdapter = FindObjectOfType<VehicleClientStateEncodingAdapter>();

			// Fixed cases: all inputs at -1 with IDs at 0, then the adapter's default state, then
			// all inputs at 1 with IDs at 255.
			var testedStates = new VehicleClientState[] 
			{
				new VehicleClientState()
				{
					Id = 0,
					VehicleInput = new VehicleInput()
					{
						Steer = -1,
						Throttle = -1
					},
					Increment = 0
				},
				encodingAdapter.GetDefaultStateEntity() as VehicleClientState,
				new VehicleClientState()
				{
					Id = 255,
					VehicleInput = new VehicleInput()
					{
						Steer = 1,
						Throttle = 1
					},
					Increment = 255
				}
			};

			foreach (var state in testedStates)
			{
				Test(state);
			}

			for (int i = 0; i < 50; i++)
			{
				// Int Range(0, 256) excludes 256, so Id and Increment span the full 0..255.
				var state = new VehicleClientState()
				{
					Id = (ushort)Random.Range(0, 256),
					VehicleInput = new VehicleInput()
					{
						Steer = Random.Range(-1f, 1f),
						Throttle = Random.Range(-1f, 1f)
					},
					Increment = (byte)Random.Range(0, 256)
				};

				Test(state);
			}

			IntegrationTest.Pass(gameObject);
		}

		private void Test(VehicleClientState testedState)
		{
			var writeBuffer = new Assets.Network.BitUtils.BitBuffer();
			encodingAdapter.WriteTo(writeBuffer, testedState);

			int writedBits = writeBuffer.GetOffset();

			// The buffer is rewound so the read starts at the first written bit.
			writeBuffer.ResetOffset();

			var returnedState = encodingAdapter.ReadFrom(writeBuffer) as VehicleClientState;
			int readedBits = writeBuffer.GetOffset();
			
			UnitTestHelper.AssertFormat(writedBits == readedBits, $"read({readedBits}) and writed({writedBits}) not equal");

			// Id and Increment get a margin of 1.0, while steer and throttle get 0.1.
			UnitTestHelper.DecodeAssert(testedState.Id, returnedState.Id, 1.0f, "ID");
			UnitTestHelper.DecodeAssert(testedState.VehicleInput.Steer, returnedState.VehicleInput.Steer, 0.1f, "Steer");
			UnitTestHelper.DecodeAssert(testedState.VehicleInput.Throttle, returnedState.VehicleInput.Throttle, 0.1f, "Throttle");
			UnitTestHelper.DecodeAssert(testedState.Increment, returnedState.Increment, 1.0f, "Increment");
		}
	}
}
