/*
 * Checks that the PickupSpawnerStateEncodingAdapter found in the scene encodes and decodes
 * PickupSpawnerState. Two boundary states and 50 random ones each go through Test, which writes to
 * a new BitBuffer, rewinds and reads it back. Test then compares the offsets and each field within
 * a tolerance.
 */
using System;
using TelraRio.Network;
using TelraRio.PickUps;
using UnityEngine;

namespace UnitTest
{
	[IntegrationTest.SucceedWithAssertions, IntegrationTest.Timeout( 2f ), IntegrationTest.DynamicTest( "Game" )]
	public class PickupSpawnerStateEncodingTest : MonoBehaviour
	{
		PickupSpawnerStateEncodingAdapter encodingAdapter;
		void Start()
		{
			// An adapter must already exist in the loaded scene; if none does, the field stays
			// null and the first WriteTo call throws.
			encodingAdapter = FindObjectOfType<PickupSpawnerStateEncodingAdapter>();
			// Boundary cases: first zeros with sub type -1 and timer 0, then 255 with sub type 15
			// and timer 1.
			PickupSpawnerState[] states = new PickupSpawnerState[]
			{
				//Lower values
				new PickupSpawnerState()
				{
					Id = 0,
					Increment = 0,
					PickupType = PickupType.Money,
					PickupSubType = -1,
					NormalizedTimerValue = 0f
				},
				//High Values
				new PickupSpawnerState()
				{
					Id = 255,
					Increment = 255,
					PickupType = PickupType.QuestItem,
					PickupSubType = 15,
					NormalizedTimerValue = 1f
				}
			};
			for (int i = 0; i < states.Length; i++)
				Test( states[i] );
			//Random Values
			for (int i = 0; i < 50; i++)
			{
				// Integer Random.Range excludes its upper bound, so Id and Increment fall in 0 to
				// 255, the sub type in -1 to 15, and the pickup type in 0 to the member count
				// minus one.
				var state = new PickupSpawnerState()
				{
					Id = ( ushort ) UnityEngine.Random.Range( 0, 256 ),
					Increment = ( byte ) UnityEngine.Random.Range( 0, 256 ),
					PickupType = ( PickupType ) UnityEngine.Random.Range( 0, System.Enum.GetValues( typeof( PickupType ) ).Length ),
					PickupSubType = UnityEngine.Random.Range( -1, 16 ),
					NormalizedTimerValue = UnityEngine.Random.Range( 0f, 1f )
				};
				Test( state );
			}
			IntegrationTest.Pass( gameObject );
		}

		private void Test( PickupSpawnerState orig )
		{
			Assets.Network.BitUtils.BitBuffer b = new Assets.Network.BitUtils.BitBuffer();
			encodingAdapter.WriteTo( b, orig );
			int writed = b.GetOffset();
			b.ResetOffset();
			// The as cast yields null for another type, so a wrong decode shows up as an exception
			// on the next field access rather than as a failed assertion.
			var decoded = encodingAdapter.ReadFrom( b ) as PickupSpawnerState;
			int read = b.GetOffset();

			UnitTestHelper.AssertFormat( writed == read, string.Format( "read({0}) and writed({1}) not equal", read, writed ) );
			UnitTestHelper.DecodeAssert( orig.Id, decoded.Id, 1f, "ID" );
			UnitTestHelper.DecodeAssert( orig.Increment, decoded.Increment, 1f, "Increment" );
			UnitTestHelper.DecodeAssert( ( int ) orig.PickupType, ( int ) decoded.PickupType, 1f, "Pickup Type" );
			UnitTestHelper.DecodeAssert( orig.PickupSubType, decoded.PickupSubType, 1f, "Pickup SubType" );
			// The timer is allowed a tolerance of 0.1, while every integer field is passed 1.
			UnitTestHelper.DecodeAssert( orig.NormalizedTimerValue, decoded.NormalizedTimerValue, 0.1f, "Normalized timer value" );
		}
	}
}
