using UnityEngine;
using System;

namespace UnitTest
{
	[IntegrationTest.DynamicTestAttribute("Game")]
	[IntegrationTest.SucceedWithAssertions]
	[IntegrationTest.TimeoutAttribute(5f)]
	[IntegrationTest.IgnoreAttribute]
	public class ProjectileStateEncodingTest : MonoBehaviour
	{
		private int writed;
		private int read;

		/// <summary>
		/// A single buffer is reused by every case, so each write and each read must reset the
		/// offset first.
		/// </summary>
		private Assets.Network.BitUtils.BitBuffer buffer = new Assets.Network.BitUtils.BitBuffer();

		void Start ()
		{
			TelraRio.Network.ProjectileState actual;
			TelraRio.Network.ProjectileState expected;


			//TestCase 1:
			actual = new TelraRio.Network.ProjectileState ();
			// The default Quaternion is all zeros, which is not a valid rotation, so identity is
			// set to give the angle check a meaningful input.
			actual.Rotation = Quaternion.identity;
			// Case 1 leaves the other fields at their defaults to test the zero state.
			actual.DetonateTime = 0.0f;


			buffer.ResetOffset ();
			TelraRio.Network.DataEncoder.Instance.WriteTo(buffer, actual);

			writed = buffer.GetOffset ();

			buffer.ResetOffset ();

			expected = (TelraRio.Network.ProjectileState)(TelraRio.Network.DataEncoder.Instance.ReadFrom (buffer));

			read = buffer.GetOffset ();

			// Only case 1 checks that the written and read bit counts match.
			IntegrationTest.Assert (writed == read, string.Format ("writed({0}) and read({1}) size not equal!", writed, read));

			IntegrationTest.Assert(actual.Id.Equals(expected.Id), "Id assert fail");
			// Positions must stay within 0.05 units and rotations within 2 degrees in every case.
			IntegrationTest.Assert(Vector3.Distance (actual.Position, expected.Position) < 5E-02f, "Position assert fail " + Vector3.Distance (actual.Position, expected.Position));
			IntegrationTest.Assert(Quaternion.Angle(actual.Rotation, expected.Rotation) < 2f, "Rotation assert fail angle = " + Quaternion.Angle(actual.Rotation, expected.Rotation));
			// Velocity is compared exactly here because zero is expected to decode exactly; case 3
			// allows 0.1 units for nonzero values.
			IntegrationTest.Assert(actual.Velocity.Equals(expected.Velocity), "Velocity assert fail");
			IntegrationTest.Assert(actual.Increment.Equals(expected.Increment), "Increment assert fail");
			IntegrationTest.Assert(actual.Kind.Equals(expected.Kind), "Kind assert fail");
			IntegrationTest.Assert (actual.TempId.Equals (expected.TempId), "TempId assert fail");
			// Detonate time is allowed an error of 0.1.
			UnitTestHelper.DecodeAssert(actual.DetonateTime, expected.DetonateTime, 0.1f, "Detonate time");

			//TestCase 2:
			actual = new TelraRio.Network.ProjectileState();

			// Case 2 uses the top values of 255 for Id and TempId, with fractional position
			// components and a nonzero detonate time.
			actual.Id = 255;
			actual.Increment = 5;
			actual.Kind = TelraRio.Weapon.Projectile.Kind.HeliRocket;
			actual.Position = new Vector3 (0.3f, 100f, 34.05f);
			actual.Rotation = Quaternion.Euler (new Vector3 (0.3f, 100f, 34.05f));
			actual.TempId = 255;
			actual.Velocity = Vector3.zero;
			actual.DetonateTime = 0.5f;

			buffer.ResetOffset ();
			TelraRio.Network.DataEncoder.Instance.WriteTo(buffer, actual);

			buffer.ResetOffset ();

			expected = (TelraRio.Network.ProjectileState)(TelraRio.Network.DataEncoder.Instance.ReadFrom (buffer));

			IntegrationTest.Assert(actual.Id.Equals(expected.Id), "Id assert fail");
			IntegrationTest.Assert((actual.Position - expected.Position).magnitude < 5E-02f, "Position assert fail");
			IntegrationTest.Assert(Quaternion.Angle(actual.Rotation, expected.Rotation) < 2f, "Rotation assert fail");
			IntegrationTest.Assert(actual.Velocity.Equals(expected.Velocity), "Velocity assert fail");
			IntegrationTest.Assert(actual.Increment.Equals(expected.Increment), "Increment assert fail");
			IntegrationTest.Assert(actual.Kind.Equals(expected.Kind), "Kind assert fail");
			IntegrationTest.Assert (actual.TempId.Equals (expected.TempId), "TempId assert fail");
			UnitTestHelper.DecodeAssert(actual.DetonateTime, expected.DetonateTime, 0.1f, "Detonate time");

			//TestCase 3:
			actual = new TelraRio.Network.ProjectileState();

			// Case 3 uses the opposite bounds, Id 0 and Increment 255, with a large velocity of
			// 150 on every axis.
			actual.Id = 0;
			actual.Increment = 255;
			actual.Kind = TelraRio.Weapon.Projectile.Kind.Rocket;
			actual.Position = new Vector3 (100f, 100f, 0f);
			actual.Rotation = Quaternion.Euler (Vector3.up * 100f);
			actual.TempId = 0;
			// 150 on every axis matches the upper end of the velocity range used in RandomCheck.
			actual.Velocity = new Vector3 (150f, 150f, 150f);
			actual.DetonateTime = 1.0f;

			buffer.ResetOffset ();
			TelraRio.Network.DataEncoder.Instance.WriteTo(buffer, actual);

			buffer.ResetOffset ();

			expected = (TelraRio.Network.ProjectileState)(TelraRio.Network.DataEncoder.Instance.ReadFrom (buffer));

			IntegrationTest.Assert(actual.Id.Equals(expected.Id), "Id assert fail");
			Vector3 distance = actual.Position - expected.Position;
			IntegrationTest.Assert(distance.magnitude < 5E-02f, "Position assert fail");
			IntegrationTest.Assert(Quaternion.Angle(actual.Rotation, expected.Rotation) < 2f, "Rotation assert fail");
			// Nonzero velocities may lose up to 0.1 units in encoding.
			IntegrationTest.Assert((actual.Velocity - expected.Velocity).magnitude < 1E-01f, "Velocity assert fail");
			IntegrationTest.Assert(actual.Increment.Equals(expected.Increment), "Increment assert fail");
			IntegrationTest.Assert(actual.Kind.Equals(expected.Kind), "Kind assert fail");
			IntegrationTest.Assert (actual.TempId.Equals (expected.TempId), "TempId assert fail");
			UnitTestHelper.DecodeAssert(actual.DetonateTime, expected.DetonateTime, 0.1f, "Detonate time");
		
			IntegrationTest.Pass (gameObject);
		}

		/// <summary>
		/// A randomized single round trip, not called from Start in this code.
		/// </summary>
		public void RandomCheck()
		{
			var projectiles = System.Enum.GetValues(typeof(TelraRio.Weapon.Projectile.Kind));
			TelraRio.Network.ProjectileState actual;
			TelraRio.Network.ProjectileState expected;

			TelraRio.Network.ProjectileState actualProjectileState = new TelraRio.Network.ProjectileState();
			// Random ids stay within 0 to 255, the same range as the fixed cases.
			actualProjectileState.Id = (ushort)UnityEngine.Random.Range(0, 256);
			actualProjectileState.Increment = (byte)UnityEngine.Random.Range(0, 256);
			// The kind is chosen from the enum's actual values, so gaps in the enum values do not
			// matter here.
			actualProjectileState.Kind = (TelraRio.Weapon.Projectile.Kind)projectiles.GetValue(UnityEngine.Random.Range(0, projectiles.Length));
			actualProjectileState.Position = UnitTestHelper.RandomPosition();
			actualProjectileState.Rotation = UnityEngine.Random.rotationUniform;
			actualProjectileState.TempId = (byte)UnityEngine.Random.Range(0, 256);
			// Each velocity component lies within plus or minus 150, the range covered by the 0.1
			// tolerance below.
			actualProjectileState.Velocity = new Vector3(UnityEngine.Random.Range(-150f, 150f), UnityEngine.Random.Range(-150f, 150f), UnityEngine.Random.Range(-150f, 150f));

			actual = actualProjectileState;

			buffer.ResetOffset();
			TelraRio.Network.DataEncoder.Instance.WriteTo(buffer, actual);

			buffer.ResetOffset();

			expected = (TelraRio.Network.ProjectileState)(TelraRio.Network.DataEncoder.Instance.ReadFrom(buffer));

			UnitTestHelper.AssertFormat(actual.Id.Equals(expected.Id), "Id assert fail {0} != {1}", actual.Id, expected.Id);
			Vector3 distance = actual.Position - expected.Position;
			UnitTestHelper.AssertFormat(distance.magnitude < 5E-02f, "Position assert fail {0} != {1}", actual.Position, expected.Position);
			UnitTestHelper.AssertFormat(Quaternion.Angle(actual.Rotation, expected.Rotation) < 2f, "Rotation assert fail angle {0} != {1}", actual.Rotation, expected.Rotation);
			UnitTestHelper.AssertFormat((actual.Velocity - expected.Velocity).magnitude < 1E-01f, "Velocity assert fail {0} != {1}", actual.Velocity, expected.Velocity);
			UnitTestHelper.AssertFormat(actual.Increment.Equals(expected.Increment), "Increment assert fail {0} != {1}", actual.Increment, expected.Increment);
			UnitTestHelper.AssertFormat(actual.Kind.Equals(expected.Kind), "Kind assert fail {0} != {1}", actual.Kind, expected.Kind);
			UnitTestHelper.AssertFormat(actual.TempId.Equals(expected.TempId), "TempId assert fail {0} != {1}", actual.TempId, expected.TempId);
		}
	}
}
