/*
 * Checks that the PickupTakedStateEncodingAdapter found in the scene round-trips PickupTakedState.
 * A zero state, a 255 state and 50 random ones go through Test, which writes to a new BitBuffer,
 * rewinds and reads it back. Test then compares the offsets, the taken pickup id and the picker
 * id.
 */
using System;
using TelraRio.Network;
using UnityEngine;

namespace UnitTest
{
	[IntegrationTest.DynamicTest( "Game" )]
	[IntegrationTest.SucceedWithAssertions, IntegrationTest.Timeout( 2f )]
	public class PickupTakedStateEncodingTest : MonoBehaviour
	{
		PickupTakedStateEncodingAdapter encodingAdapter;
		void Start()
		{
			// The adapter must already be in the scene, since FindObjectOfType returns null
			// otherwise.
			encodingAdapter = FindObjectOfType<PickupTakedStateEncodingAdapter>();
			PickupTakedState[] states = new PickupTakedState[]
			{
				//Lower values
				new PickupTakedState()
				{
					TakedPickupID = 0,
					PickerID = 0
				},
				//High Values
				new PickupTakedState()
				{
					TakedPickupID = 255,
					PickerID = 255
				}
			};
			for (int i = 0; i < states.Length; i++)
				Test( states[i] );
			//Random Values
			for (int i = 0; i < 50; i++)
			{
				// Random.Range(0, 256) gives ids from 0 to 255, the same span as the boundary
				// states.
				var state = new PickupTakedState()
				{
					TakedPickupID = ( ushort ) UnityEngine.Random.Range( 0, 256 ),
					PickerID = ( ushort ) UnityEngine.Random.Range( 0, 256 ),
				};
				Test( state );
			}
			IntegrationTest.Pass( gameObject );
		}

		private void Test( PickupTakedState orig )
		{
			Assets.Network.BitUtils.BitBuffer b = new Assets.Network.BitUtils.BitBuffer();
			encodingAdapter.WriteTo( b, orig );
			int writed = b.GetOffset();
			// Rewinding lets ReadFrom start at the first written position.
			b.ResetOffset();
			var decoded = encodingAdapter.ReadFrom( b ) as PickupTakedState;
			int read = b.GetOffset();

			UnitTestHelper.AssertFormat( writed == read, string.Format( "read({0}) and writed({1}) not equal", read, writed ) );
			UnitTestHelper.DecodeAssert( orig.TakedPickupID, decoded.TakedPickupID, 1f, "Taked Pickup ID" );
			UnitTestHelper.DecodeAssert( orig.PickerID, decoded.PickerID, 1f, "Picker ID" );
		}
	}
}
