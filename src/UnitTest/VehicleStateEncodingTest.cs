/*
 * Round-trips VehicleState values through DataEncoder and a BitBuffer. Positions are placed at the
 * edges of the area given by the world bounds from EncodingHelperManager. Start runs three fixed
 * cases through Test, then one more case with zero velocity and zero input that must decode back
 * to exactly zero. Test checks that the read consumes as many bits as the write, then compares
 * every field with its own margin. RandomTest feeds 50000 random states through the same Test.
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
	public class VehicleStateEncodingTest : MonoBehaviour
	{
		void Start()
		{
			// The Min and Max bounds on each axis come from this shared instance and set the
			// position range the cases use.
			var helper = EncodingHelperManager.Instance;
			var testedStates = new VehicleState[]
			{
				new VehicleState()
				{
					// Lower extreme: the minimum corner, every quaternion component at -1 (length
					// 2, not a unit rotation), velocity (-56, -15, -50), inputs at -1, controller
					// type None, and zero HP and IDs.
					Id = 0,
					Position = new Vector3()
					{
						x = helper.MinX,
						y = helper.MinY,
						z = helper.MinZ
					},
					Rotation = new Quaternion()
					{
						x = -1,
						y = -1,
						z = -1,
						w = -1
					},
					Velocity = new Vector3(-56, -15, -50),
					VehicleInput = new VehicleInput()
					{
						Steer = -1,
						Throttle = -1
					},
					VehicleControllerType = VehiclesManager.VehicleControllerType.None,
					VehicleHP = 0,
					DriverId = 0,
					DriverHP = 0,
					DriverIsPlayer = false,
					Increment = 0
				},
				DataEncoder.Instance.GetEncodingAdapterByType<VehicleState>().GetDefaultStateEntity() as VehicleState,
				new VehicleState()
				{
					Id = 255,
					Position = new Vector3()
					{
						x = helper.MaxX,
						y = helper.MaxY,
						z = helper.MaxZ
					},
					Rotation = new Quaternion()
					{
						x = 1,
						y = 1,
						z = 1,
						w = 1
					},
					Velocity = new Vector3(56, 15, 50),
					VehicleInput = new VehicleInput()
					{
						Steer = 1,
						Throttle = 1
					},
					VehicleControllerType = VehiclesManager.VehicleControllerType.Autopilot,
					VehicleHP = 1000,
					DriverId = 254,
					DriverHP = 1000,
					DriverIsPlayer = true,
					Increment = 255
				}
			};

			foreach(var state in testedStates)
			{
				Test(state);
			}

			// A mixed corner (min X and Y, max Z) with identity rotation, zero velocity and zero
			// input, checked on its own after the loop.
			var testedState = new VehicleState()
			{
				Id = 255,
				Position = new Vector3()
				{
					x = helper.MinX,
					y = helper.MinY,
					z = helper.MaxZ
				},
				Rotation = Quaternion.identity,
				Velocity = Vector3.zero,
				VehicleInput = new VehicleInput()
				{
					Steer = 0,
					Throttle = 0
				},
				VehicleControllerType = VehiclesManager.VehicleControllerType.Autopilot,
				VehicleHP = 1000,
				DriverId = 128,
				DriverHP = 1000,
				DriverIsPlayer = true,
				Increment = 128
			};

			var writeBuffer = new BitBuffer();
			DataEncoder.Instance.WriteTo(writeBuffer, testedState);

			writeBuffer.ResetOffset();

			var returnedState = DataEncoder.Instance.ReadFrom(writeBuffer) as VehicleState;
			
			// A margin of 0 means zero velocity and zero steer and throttle must come back as
			// exact zeros, not merely values near zero. Position, rotation and the other fields
			// are not compared for this case.
			UnitTestHelper.DecodeAssert(testedState.Velocity.x, returnedState.Velocity.x, 0.0f, "Velocity X");
			UnitTestHelper.DecodeAssert(testedState.Velocity.y, returnedState.Velocity.y, 0.0f, "Velocity Y");
			UnitTestHelper.DecodeAssert(testedState.Velocity.z, returnedState.Velocity.z, 0.0f, "Velocity Z");
			UnitTestHelper.DecodeAssert(testedState.VehicleInput.Steer, returnedState.VehicleInput.Steer, 0.0f, "Steer");
			UnitTestHelper.DecodeAssert(testedState.VehicleInput.Throttle, returnedState.VehicleInput.Throttle, 0.0f, "Throttle");

			IntegrationTest.Pass(gameObject);
		}

		/// <summary>
		/// Stress variant that sends 50000 random states through Test.
		/// </summary>
		private void RandomTest()
		{
			var helper = EncodingHelperManager.Instance;

			for (int i = 0; i < 50000; i++)
			{

				// Velocity is drawn in ±50 on each axis, narrower than the ±56 of the fixed case.
				// Rotation components are drawn independently in -1..1, so the quaternion is
				// generally not unit length. Controller type falls in 0..2, DriverId in 0..254
				// because int Range excludes 255, and DriverIsPlayer is true for about half the
				// draws.
				var testedState = new VehicleState()
				{
					Id = (ushort)Random.Range(0, 256),
					Position = new Vector3()
					{
						x = Random.Range(helper.MinX, helper.MaxX),
						y = Random.Range(helper.MinY, helper.MaxY),
						z = Random.Range(helper.MinZ, helper.MaxZ)
					},
					Rotation = new Quaternion
					{
						x = Random.Range(-1f, 1f),
						y = Random.Range(-1f, 1f),
						z = Random.Range(-1f, 1f),
						w = Random.Range(-1f, 1f)
					},
					Velocity = new Vector3()
					{
						x = Random.Range(-50f, 50f),
						y = Random.Range(-50f, 50f),
						z = Random.Range(-50f, 50f)
					},
					VehicleInput = new VehicleInput()
					{
						Steer = Random.Range(-1f, 1f),
						Throttle = Random.Range(-1f, 1f)
					},
					VehicleControllerType = (VehiclesManager.VehicleControllerType)Random.Range(0, 3),
					VehicleHP = Random.Range(0f, 1000f),
					DriverId = (ushort)Random.Range(0, 255),
					DriverHP = Random.Range(0f, 1000f),
					DriverIsPlayer = Random.Range(0, 2) == 0 ? false : true,
					Increment = (byte) Random.Range(0, 256)
				};

				Test(testedState);
			}
		}

		private void Test(VehicleState testedState)
		{
			var writeBuffer = new BitBuffer();
			DataEncoder.Instance.WriteTo(writeBuffer, testedState);
			// The bit count is taken before rewinding so it can be compared with how far ReadFrom
			// advanced.
			int writedBits = writeBuffer.GetOffset();
			writeBuffer.ResetOffset();

			var returnedState = DataEncoder.Instance.ReadFrom(writeBuffer) as VehicleState;
			int readedBits = writeBuffer.GetOffset();
			IntegrationTest.Assert(writedBits == readedBits, $"writed({writedBits}) and read({readedBits}) size not equal!");

			UnitTestHelper.DecodeAssert(testedState.Id, returnedState.Id, 1.0f, "ID");
			UnitTestHelper.DecodeAssert(testedState.Position.x, returnedState.Position.x, 0.1f, "Position X");
			UnitTestHelper.DecodeAssert(testedState.Position.y, returnedState.Position.y, 0.1f, "Position Y");
			UnitTestHelper.DecodeAssert(testedState.Position.z, returnedState.Position.z, 0.1f, "Position Z");
			// Rotation gets a margin of 0.07, the whole-number fields 1.0, and HP 1.0 on its
			// 0..1000 scale.
			UnitTestHelper.DecodeAssert(testedState.Rotation, returnedState.Rotation, 0.07f, "Rotation");
			UnitTestHelper.DecodeAssert(testedState.Velocity.x, returnedState.Velocity.x, 0.1f, "Velocity X");
			UnitTestHelper.DecodeAssert(testedState.Velocity.y, returnedState.Velocity.y, 0.1f, "Velocity Y");
			UnitTestHelper.DecodeAssert(testedState.Velocity.z, returnedState.Velocity.z, 0.1f, "Velocity Z");
			UnitTestHelper.DecodeAssert(testedState.Increment, returnedState.Increment, 1.0f, "Increment");
			UnitTestHelper.DecodeAssert(testedState.VehicleInput.Steer, returnedState.VehicleInput.Steer, 0.1f, "Steer");
			UnitTestHelper.DecodeAssert(testedState.VehicleInput.Throttle, returnedState.VehicleInput.Throttle, 0.1f, "Throttle");
			UnitTestHelper.DecodeAssert((int)testedState.VehicleControllerType, (int)returnedState.VehicleControllerType, 1.0f, "Vehicle controller type");
			UnitTestHelper.DecodeAssert(testedState.VehicleHP, returnedState.VehicleHP, 1.0f, "Vehicle HP");
			UnitTestHelper.DecodeAssert(testedState.DriverId, returnedState.DriverId, 1.0f, "Driver ID");
			UnitTestHelper.DecodeAssert(testedState.DriverHP, returnedState.DriverHP, 1.0f, "Driver HP");
			// DriverIsPlayer is a bool, so it goes to an overload that takes no margin.
			UnitTestHelper.DecodeAssert(testedState.DriverIsPlayer, returnedState.DriverIsPlayer, "Driver Is Player");
		}
	}
}
