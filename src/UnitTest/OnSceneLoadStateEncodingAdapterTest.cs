/*
 * Round-trips OnSceneLoadState for each Locations value through DataEncoder and a BitBuffer,
 * checking that the read and write offsets match and that Location survives.
 */
using System;
using TelraRio.Network;
using UnityEngine;

namespace UnitTest
{
	[IntegrationTest.DynamicTest( "Game" )]
	[IntegrationTest.SucceedWithAssertions, IntegrationTest.Timeout( 1f )]
	public class OnSceneLoadStateEncodingAdapterTest : MonoBehaviour
	{
		void Start()
		{
			var state = new OnSceneLoadState();
			var newState = new OnSceneLoadState();

			// The counter runs from 0 to the number of declared names minus one and is cast to
			// Locations, which reaches every member only when they are numbered from 0 upward
			// without gaps.
			for (int i = 0; i < Enum.GetNames( typeof( Locations ) ).Length; i++)
			{
				state.Location = ( Locations ) i;
				var b = new Assets.Network.BitUtils.BitBuffer();
				DataEncoder.Instance.WriteTo( b, state );
				var writedSize = b.GetOffset();

				b.ResetOffset();
				newState = ( OnSceneLoadState ) DataEncoder.Instance.ReadFrom( b );
				var readSize = b.GetOffset();

				IntegrationTest.Assert( writedSize == readSize, string.Format( "writed({0}) and read({1}) size not equal!", writedSize, readSize ) );

				IntegrationTest.Assert( state.Location == newState.Location, string.Format( "Location not decoded" ) );
			}
			IntegrationTest.Pass( gameObject );
		}
	}
}
