/*
 * Round-trips ShootProjectileState values through the shared DataEncoder and a BitBuffer, then
 * checks that the decoded copy matches the original. Start runs three fixed cases in turn, reusing
 * one buffer for each: rewind, write, rewind again, read, compare. The owner ID and TempId must
 * come back exactly. Direction and position may drift by small amounts, measured as an angle and
 * as a distance. RandomCheck runs the same round trip once with random values.
 */
using System;
using Assets.Network.BitUtils;
using UnityEngine;
using TelraRio.Network;
using TelraRio.Network.Shooting;

namespace UnitTest
{
	/// <summary>
	/// These attributes mark the class as an integration test that is created in the Game scene,
	/// limited to two seconds, judged by its assertions and marked Ignore.
	/// </summary>
	[IntegrationTest.SucceedWithAssertions]
	[IntegrationTest.Timeout(2)]
	[IntegrationTest.Ignore]
	[IntegrationTest.DynamicTest("Game")]
	public class ShootProjectileStateEncodingTest : MonoBehaviour
	{

		void Start()
		{
			// One buffer serves all three cases in Start. Each case rewinds it before writing, so
			// writing starts again from the beginning instead of after the previous case.
			var buffer = new BitBuffer();

			// First case: all zeros with a unit direction along negative X, which is the low end
			// of both ID values.
			var testedState = new ShootProjectileState()
			{
				ShootOwnerId = 0,
				ShootPosition = new Vector3(0, 0, 0),
				ShootDirection = Vector3.left,
				TempId = 0,
			};

			buffer.ResetOffset();
			DataEncoder.Instance.WriteTo(buffer, testedState);

			// The offset is rewound between the write and the read so that ReadFrom starts at the
			// first bit WriteTo produced, not past the written data.
			buffer.ResetOffset();
			// ReadFrom returns the decoded object without a target type. If a different state type
			// comes back, the as cast yields null and the field accesses below throw.
			var decodedState = DataEncoder.Instance.ReadFrom(buffer) as ShootProjectileState;

			UnitTestHelper.AssertFormat(testedState.ShootOwnerId == decodedState.ShootOwnerId, "ShootOwnerId check failed: {0} != {1}", testedState.ShootOwnerId, decodedState.ShootOwnerId);
			// Vector3.Angle gives degrees, so the direction may be off by less than 0.015 degrees.
			// The position check below uses the same 0.015 bound, but as a distance in world
			// units.
			var delta = Vector3.Angle(testedState.ShootDirection, decodedState.ShootDirection);
			UnitTestHelper.AssertFormat(delta < 0.015f, "ShootDirection check failed: {0} != {1}, delta = {2}", testedState.ShootDirection, decodedState.ShootDirection, delta);
			delta = Vector3.Distance(testedState.ShootPosition, decodedState.ShootPosition);
			UnitTestHelper.AssertFormat(delta < 0.015f, "ShootPosition check failed: {0} != {1}, delta = {2}", testedState.ShootPosition, decodedState.ShootPosition, delta);
			UnitTestHelper.AssertFormat(testedState.TempId == decodedState.TempId, "TempId check failed: {0} != {1}", testedState.TempId, decodedState.TempId);

			// Second case: both IDs at 255, an off-grid position such as z = 112.001, and the
			// diagonal direction (1,1,1) normalized, about 0.577 on each axis.
			testedState = new ShootProjectileState()
			{
				ShootOwnerId = 255,
				ShootPosition = new Vector3(12.3f, 20, 112.001f),
				ShootDirection = Vector3.one.normalized,
				TempId = 255,
			};

			buffer.ResetOffset();
			DataEncoder.Instance.WriteTo(buffer, testedState);

			buffer.ResetOffset();
			decodedState = DataEncoder.Instance.ReadFrom(buffer) as ShootProjectileState;

			UnitTestHelper.AssertFormat(testedState.ShootOwnerId == decodedState.ShootOwnerId, "ShootOwnerId check failed: {0} != {1}", testedState.ShootOwnerId, decodedState.ShootOwnerId);
			delta = Vector3.Angle(testedState.ShootDirection, decodedState.ShootDirection);
			UnitTestHelper.AssertFormat(delta < 0.015f, "ShootDirection check failed: {0} != {1}, delta = {2}", testedState.ShootDirection, decodedState.ShootDirection, delta);
			delta = Vector3.Distance(testedState.ShootPosition, decodedState.ShootPosition);
			UnitTestHelper.AssertFormat(delta < 0.015f, "ShootPosition check failed: {0} != {1}, delta = {2}", testedState.ShootPosition, decodedState.ShootPosition, delta);
			UnitTestHelper.AssertFormat(testedState.TempId == decodedState.TempId, "TempId check failed: {0} != {1}", testedState.TempId, decodedState.TempId);

			// Third case: a negative z position and a direction with mixed signs, normalized from
			// (12.3, -20, 112.001).
			testedState = new ShootProjectileState()
			{
				ShootOwnerId = 23,
				ShootPosition = new Vector3(102.3f, 100, -212.001f),
				ShootDirection = new Vector3(12.3f, -20, 112.001f).normalized,
				TempId = 110,
			};

			buffer.ResetOffset();
			DataEncoder.Instance.WriteTo(buffer, testedState);

			buffer.ResetOffset();
			decodedState = DataEncoder.Instance.ReadFrom(buffer) as ShootProjectileState;

			UnitTestHelper.AssertFormat(testedState.ShootOwnerId == decodedState.ShootOwnerId, "ShootOwnerId check failed: {0} != {1}", testedState.ShootOwnerId, decodedState.ShootOwnerId);
			delta = Vector3.Angle(testedState.ShootDirection, decodedState.ShootDirection);
			UnitTestHelper.AssertFormat(delta < 0.015f, "ShootDirection check failed: {0} != {1}, delta = {2}", testedState.ShootDirection, decodedState.ShootDirection, delta);
			delta = Vector3.Distance(testedState.ShootPosition, decodedState.ShootPosition);
			UnitTestHelper.AssertFormat(delta < 0.015f, "ShootPosition check failed: {0} != {1}, delta = {2}", testedState.ShootPosition, decodedState.ShootPosition, delta);
			UnitTestHelper.AssertFormat(testedState.TempId == decodedState.TempId, "TempId check failed: {0} != {1}", testedState.TempId, decodedState.TempId);

			// This call is reached only when every step above has run without throwing.
			IntegrationTest.Pass(gameObject);
		}

		/// <summary>
		/// With int arguments, Range(0, 255) excludes 255, so the owner ID and TempId fall in
		/// 0..254. The direction is a random unit vector.
		/// </summary>
		public void RandomCheck()
		{
			var buffer = new BitBuffer();

			var testedState = new ShootProjectileState()
			{
				ShootOwnerId = UnityEngine.Random.Range(0, 255),
				ShootPosition = UnitTestHelper.RandomPosition(),
				ShootDirection = UnityEngine.Random.onUnitSphere,
				TempId = (byte)UnityEngine.Random.Range(0, 255),
			};

			buffer.ResetOffset();
			DataEncoder.Instance.WriteTo(buffer, testedState);

			buffer.ResetOffset();
			var decodedState = DataEncoder.Instance.ReadFrom(buffer) as ShootProjectileState;

			UnitTestHelper.AssertFormat(testedState.ShootOwnerId == decodedState.ShootOwnerId, "ShootOwnerId check failed: {0} != {1}", testedState.ShootOwnerId, decodedState.ShootOwnerId);
			var delta = Vector3.Angle(testedState.ShootDirection, decodedState.ShootDirection);
			UnitTestHelper.AssertFormat(delta < 0.015f, "ShootDirection check failed: {0} != {1}, delta = {2}", testedState.ShootDirection, decodedState.ShootDirection, delta);
			delta = Vector3.Distance(testedState.ShootPosition, decodedState.ShootPosition);
			UnitTestHelper.AssertFormat(delta < 0.015f, "ShootPosition check failed: {0} != {1}, delta = {2}", testedState.ShootPosition, decodedState.ShootPosition, delta);
			UnitTestHelper.AssertFormat(testedState.TempId == decodedState.TempId, "TempId check failed: {0} != {1}", testedState.TempId, decodedState.TempId);
		}
	}
}
