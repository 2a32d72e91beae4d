/*
 * Checks that the ShootHitEncodingAdapter found in the scene round-trips ShootHitState. The fixed
 * states are the low corner of EncodingHelperManager's position bounds, the adapter's default and
 * the high corner, and 50 random states follow. Each goes through Test, which writes to a new
 * BitBuffer, rewinds and reads it back. Test compares the offsets, ids, shoot time and positions
 * within a tolerance, and the direction by angle.
 */
using TelraRio.Network;
using TelraRio.Network.Shooting;
using UnityEngine;

namespace UnitTest
{
	[IntegrationTest.SucceedWithAssertions, IntegrationTest.Timeout( 2f ), IntegrationTest.DynamicTest( "Game" )]
	public class ShootStateEncodingTest : MonoBehaviour
	{
		ShootHitEncodingAdapter hitEncodingAdapter;

		void Start()
		{
			// The adapter must already exist in the scene; if it does not, the
			// GetDefaultStateEntity call below throws.
			hitEncodingAdapter = FindObjectOfType<ShootHitEncodingAdapter>();
			// The manager's Min and Max values bound every ShootPosition built here.
			var helperManager = EncodingHelperManager.Instance;
			ShootHitState[] states = new ShootHitState[]
			{
				//Lower values
				new ShootHitState()
				{
					ShootOwnerId = 0,
					ShootPosition = new Vector3( helperManager.MinX, helperManager.MinY, helperManager.MinZ ),
					ShootDirection = new Vector3( -1, -1, -1 ).normalized,
					TracerType = TracerType.SimpleBullet,
					TargetId = 0,
					ShootTime = 0f,
					HitPosition =  new Vector3( -10, -10, -10 )
				},
				hitEncodingAdapter.GetDefaultStateEntity() as ShootHitState,
				//High Values
				new ShootHitState()
				{
					ShootOwnerId = 255,
					ShootPosition = new Vector3( helperManager.MaxX, helperManager.MaxY, helperManager.MaxZ ),
					ShootDirection = new Vector3( 1, 1, 1 ).normalized,
					TracerType = TracerType.LongRedLaser,
					TargetId = 255,
					ShootTime = NetworkShootManager.PositionsLifeTime,
					HitPosition =  new Vector3( 10, 10, 10 )
				},
			};
			for (int i = 0; i < states.Length; i++)
				Test( states[i] );
			//Random Values
			for (int i = 0; i < 50; i++)
			{
				// Integer Random.Range excludes its upper bound, so ids run from 0 to 255 and each
				// HitPosition component is a whole number from -10 to 9. Float ranges include both
				// ends, so ShootTime may equal PositionsLifeTime.
				var state = new ShootHitState()
				{
					ShootOwnerId = UnityEngine.Random.Range( 0, 256 ),
					ShootPosition = new Vector3( UnityEngine.Random.Range( helperManager.MinX, helperManager.MaxX ), UnityEngine.Random.Range( helperManager.MinY, helperManager.MaxY ), UnityEngine.Random.Range( helperManager.MinZ, helperManager.MaxZ ) ),
					ShootDirection = new Vector3( UnityEngine.Random.Range( -1f, 1f ), UnityEngine.Random.Range( -1f, 1f ), UnityEngine.Random.Range( - 1f, 1f ) ).normalized,
					TracerType = ( TracerType ) UnityEngine.Random.Range( 0, System.Enum.GetValues( typeof( TracerType ) ).Length ),
					TargetId = UnityEngine.Random.Range( 0, 256 ),
					ShootTime = UnityEngine.Random.Range( 0f, NetworkShootManager.PositionsLifeTime ),
					HitPosition = new Vector3( UnityEngine.Random.Range( -10, 10 ), UnityEngine.Random.Range( -10, 10 ), UnityEngine.Random.Range( -10, 10 ) )
				};
				Test( state );
			}
			IntegrationTest.Pass( gameObject );
		}

		private void Test( ShootHitState orig )
		{
			Assets.Network.BitUtils.BitBuffer b = new Assets.Network.BitUtils.BitBuffer();
			hitEncodingAdapter.WriteTo( b, orig );
			int writed = b.GetOffset();
			b.ResetOffset();
			var decoded = hitEncodingAdapter.ReadFrom( b ) as ShootHitState;
			int read = b.GetOffset();

			UnitTestHelper.AssertFormat( writed == read, string.Format( "read({0}) and writed({1}) not equal", read, writed ) );
			UnitTestHelper.DecodeAssert( orig.ShootOwnerId, decoded.ShootOwnerId, 1f, "Owner ID" );
			// Positions are compared by distance and the direction by angle, each with 0.01, so
			// small rounding from encoding still passes.
			UnitTestHelper.DecodeDistance( orig.ShootPosition, decoded.ShootPosition, 0.01F, "Shoot Position" );
			UnitTestHelper.DecodeAngle( orig.ShootDirection, decoded.ShootDirection, 0.01F, "Shoot direction" );
			UnitTestHelper.DecodeAssert( orig.TargetId, decoded.TargetId, 1f, "Target ID" );
			UnitTestHelper.DecodeAssert( orig.ShootTime, decoded.ShootTime, 0.01F, "Shoot Time" );
			UnitTestHelper.DecodeDistance( orig.HitPosition, decoded.HitPosition, 0.01F, "Hit Position" );
		}
	}
}
