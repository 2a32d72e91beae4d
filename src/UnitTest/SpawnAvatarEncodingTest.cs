/*
 * Round-trips 250 SpawnAvatarState values through DataEncoder, with Id equal to the loop counter
 * and ChracterItemId drawn from 0 to 63, and checks both after decoding. Unlike the other encoding
 * tests, it does not compare write and read offsets.
 */
using System;
using TelraRio.Network;
using UnityEngine;

namespace UnitTest
{
	[IntegrationTest.DynamicTest( "Game" )]
	[IntegrationTest.SucceedWithAssertions, IntegrationTest.Timeout( 5f )]
	public class SpawnAvatarEncodingTest : MonoBehaviour
	{
		void Start()
		{
			//Random test
			for (int i = 0; i < 250; i++)
			{
				var state = new SpawnAvatarState();
				state.Id = ( ushort ) i;
				state.ChracterItemId = UnityEngine.Random.Range( 0, 64 );

				var b = new Assets.Network.BitUtils.BitBuffer();
				DataEncoder.Instance.WriteTo( b, state );

				b.ResetOffset();
				var newState = ( SpawnAvatarState ) DataEncoder.Instance.ReadFrom( b );

				IntegrationTest.Assert( state.Id == newState.Id, "id not decod" );
				UnitTestHelper.DecodeAssert( state.ChracterItemId, newState.ChracterItemId, 1f, "ChracterItemId" );
			}

			IntegrationTest.Pass( gameObject );
		}
	}
}
