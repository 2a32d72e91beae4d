/*
 * Round-trips ProjectileState through DataEncoder.Instance in three fixed cases inside Start. The
 * first case is almost all defaults, the second uses high Id and TempId with a HeliRocket, and the
 * third uses zero Id with the highest Increment and a large velocity. Id, Increment, Kind and
 * TempId must match exactly. Position may differ by under 0.05 and rotation by under 2 degrees,
 * and DetonateTime is checked with a 0.1 tolerance. Velocity must match exactly when it is zero
 * and within 0.1 otherwise. One buffer field is shared by all cases and by RandomCheck, and it is
 * rewound before every write and read. Only the first case compares write and read offsets.
 */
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
		/// <summary>
		/// Set only in test case 1; the later cases leave these values unchanged.
		/// </summary>
		private int writed;
		private int read;

		/// <summary>
		/// Shared across Start and RandomCheck, so each write and read must be preceded by
		/// ResetOffset.
		/// </summary>
		private Assets.Network.BitUtils.BitBuffer buffer = new Assets.Network.BitUtils.BitBuffer();

		void Start ()
		{
			TelraRio.Network.ProjectileState original;
			TelraRio.Network.ProjectileState decoded;


			//TestCase 1:
			original = new TelraRio.Network.ProjectileState ();
			// Identity rotation, with every other field left at its default, is the baseline case.
			original.Rotation = Quaternion.identity;
			original.DetonateTime = 0.0f;


			buffer.ResetOffset ();
			TelraRio.Network.DataEncoder.Instance.WriteTo(buffer, original);

			writed = buffer.GetOffset ();

			buffer.ResetOffset ();

			decoded = (TelraRio.Network.ProjectileState)(TelraRio.Network.DataEncoder.Instance.ReadFrom (buffer));

			read = buffer.GetOffset ();

			// Equal offsets show the reader consumed exactly the written data; cases 2 and 3 skip
			// this check.
			IntegrationTest.Assert (writed == read, string.Format ("writed({0}) and read({1}) size not equal!", writed, read));

			IntegrationTest.Assert(original.Id.Equals(decoded.Id), "Id assert fail");
			// 5E-02f is 0.05 world units of allowed position error.
			IntegrationTest.Assert(Vector3.Distance (original.Position, decoded.Position) < 5E-02f, "Position assert fail " + Vector3.Distance (original.Position, decoded.Position));
			IntegrationTest.Assert(Quaternion.Angle(original.Rotation, decoded.Rotation) < 2f, "Rotation assert fail angle = " + Quaternion.Angle(original.Rotation, decoded.Rotation));
			// Vector3.Equals compares components exactly, so the default zero velocity must decode
			// exactly.
			IntegrationTest.Assert(original.Velocity.Equals(decoded.Velocity), "Velocity assert fail");
			IntegrationTest.Assert(original.Increment.Equals(decoded.Increment), "Increment assert fail");
			IntegrationTest.Assert(original.Kind.Equals(decoded.Kind), "Kind assert fail");
			IntegrationTest.Assert (original.TempId.Equals (decoded.TempId), "TempId assert fail");
			UnitTestHelper.DecodeAssert(original.DetonateTime, decoded.DetonateTime, 0.1f, "Detonate time");

			//TestCase 2:
			original = new TelraRio.Network.ProjectileState();

			// 255 for both Id and TempId tests the top of the byte range.
			original.Id = 255;
			original.Increment = 5;
			original.Kind = TelraRio.Weapon.Projectile.Kind.HeliRocket;
			original.Position = new Vector3 (0.3f, 100f, 34.05f);
			// The same numbers serve as position and as Euler angles in degrees for the rotation.
			original.Rotation = Quaternion.Euler (new Vector3 (0.3f, 100f, 34.05f));
			original.TempId = 255;
			// Zero velocity again, so the exact Equals check below applies.
			original.Velocity = Vector3.zero;
			// With the 0.1 tolerance, any decoded value strictly between 0.4 and 0.6 passes.
			original.DetonateTime = 0.5f;

			buffer.ResetOffset ();
			TelraRio.Network.DataEncoder.Instance.WriteTo(buffer, original);

			buffer.ResetOffset ();

			decoded = (TelraRio.Network.ProjectileState)(TelraRio.Network.DataEncoder.Instance.ReadFrom (buffer));

			IntegrationTest.Assert(original.Id.Equals(decoded.Id), "Id assert fail");
			IntegrationTest.Assert((original.Position - decoded.Position).magnitude < 5E-02f, "Position assert fail");
			IntegrationTest.Assert(Quaternion.Angle(original.Rotation, decoded.Rotation) < 2f, "Rotation assert fail");
			IntegrationTest.Assert(original.Velocity.Equals(decoded.Velocity), "Velocity assert fail");
			IntegrationTest.Assert(original.Increment.Equals(decoded.Increment), "Increment assert fail");
			IntegrationTest.Assert(original.Kind.Equals(decoded.Kind), "Kind assert fail");
			IntegrationTest.Assert (original.TempId.Equals (decoded.TempId), "TempId assert fail");
			UnitTestHelper.DecodeAssert(original.DetonateTime, decoded.DetonateTime, 0.1f, "Detonate time");

			//TestCase 3:
			original = new TelraRio.Network.ProjectileState();

			original.Id = 0;
			// An Increment of 255 tests the top of its byte range, while Id and TempId sit at 0.
			original.Increment = 255;
			original.Kind = TelraRio.Weapon.Projectile.Kind.Rocket;
			original.Position = new Vector3 (100f, 100f, 0f);
			original.Rotation = Quaternion.Euler (Vector3.up * 100f);
			original.TempId = 0;
			// A nonzero velocity is compared by magnitude below 0.1 rather than by exact Equals.
			original.Velocity = new Vector3 (150f, 150f, 150f);
			original.DetonateTime = 1.0f;

			buffer.ResetOffset ();
			TelraRio.Network.DataEncoder.Instance.WriteTo(buffer, original);

			buffer.ResetOffset ();

			decoded = (TelraRio.Network.ProjectileState)(TelraRio.Network.DataEncoder.Instance.ReadFrom (buffer));

			IntegrationTest.Assert(original.Id.Equals(decoded.Id), "Id assert fail");
			Vector3 distance = original.Position - decoded.Position;
			IntegrationTest.Assert(distance.magnitude < 5E-02f, "Position assert fail");
			IntegrationTest.Assert(Quaternion.Angle(original.Rotation, decoded.Rotation) < 2f, "Rotation assert fail");
			// The allowed error is 1E-01f, or 0.1, in the velocity vector's length.
			IntegrationTest.Assert((original.Velocity - decoded.Velocity).magnitude < 1E-01f, "Velocity assert fail");
			IntegrationTest.Assert(original.Increment.Equals(decoded.Increment), "Increment assert fail");
			IntegrationTest.Assert(original.Kind.Equals(decoded.Kind), "Kind assert fail");
			IntegrationTest.Assert (original.TempId.Equals (decoded.TempId), "TempId assert fail");
			UnitTestHelper.DecodeAssert(original.DetonateTime, decoded.DetonateTime, 0.1f, "Detonate time");
		
			IntegrationTest.Pass (gameObject);
		}

		/// <summary>
		/// Runs one round trip with random values and reports failures with both values; Start does
		/// not call it, and it sets no DetonateTime and checks none.
		/// </summary>
		public void RandomCheck()
		{
			var projectiles = System.Enum.GetValues(typeof(TelraRio.Weapon.Projectile.Kind));
			TelraRio.Network.ProjectileState decoded;

			TelraRio.Network.ProjectileState original = new TelraRio.Network.ProjectileState();
			// Integer Range excludes 256, so Id and Increment are drawn from 0..255.
			original.Id = (ushort)UnityEngine.Random.Range(0, 256);
			original.Increment = (byte)UnityEngine.Random.Range(0, 256);
			// Picks by index from Enum.GetValues, so only defined Kind values are drawn, even if
			// they are not consecutive.
			original.Kind = (TelraRio.Weapon.Projectile.Kind)projectiles.GetValue(UnityEngine.Random.Range(0, projectiles.Length));
			original.Position = UnitTestHelper.RandomPosition();
			original.Rotation = UnityEngine.Random.rotationUniform;
			original.TempId = (byte)UnityEngine.Random.Range(0, 256);
			// The float Range includes both ends, so each component lies in -150..150.
			original.Velocity = new Vector3(UnityEngine.Random.Range(-150f, 150f), UnityEngine.Random.Range(-150f, 150f), UnityEngine.Random.Range(-150f, 150f));

			buffer.ResetOffset();
			TelraRio.Network.DataEncoder.Instance.WriteTo(buffer, original);

			buffer.ResetOffset();

			decoded = (TelraRio.Network.ProjectileState)(TelraRio.Network.DataEncoder.Instance.ReadFrom(buffer));

			UnitTestHelper.AssertFormat(original.Id.Equals(decoded.Id), "Id assert fail {0} != {1}", original.Id, decoded.Id);
			Vector3 distance = original.Position - decoded.Position;
			UnitTestHelper.AssertFormat(distance.magnitude < 5E-02f, "Position assert fail {0} != {1}", original.Position, decoded.Position);
			UnitTestHelper.AssertFormat(Quaternion.Angle(original.Rotation, decoded.Rotation) < 2f, "Rotation assert fail angle {0} != {1}", original.Rotation, decoded.Rotation);
			UnitTestHelper.AssertFormat((original.Velocity - decoded.Velocity).magnitude < 1E-01f, "Velocity assert fail {0} != {1}", original.Velocity, decoded.Velocity);
			UnitTestHelper.AssertFormat(original.Increment.Equals(decoded.Increment), "Increment assert fail {0} != {1}", original.Increment, decoded.Increment);
			UnitTestHelper.AssertFormat(original.Kind.Equals(decoded.Kind), "Kind assert fail {0} != {1}", original.Kind, decoded.Kind);
			UnitTestHelper.AssertFormat(original.TempId.Equals(decoded.TempId), "TempId assert fail {0} != {1}", original.TempId, decoded.TempId);
		}
	}
}
