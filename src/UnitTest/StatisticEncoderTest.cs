/*
 * Round-trips StatisticState through DataEncoder in three scenarios run in order: an empty state,
 * sixteen players with random frag maps, and a small fixed case. Each writes to a BitBuffer built
 * with 1024, logs its bits, rewinds, decodes, and compares the offsets and the frag and death
 * tables. Pass is reported after all three return.
 */
using System;
using TelraRio.Network;
using UnityEngine;

namespace UnitTest
{
	[IntegrationTest.SucceedWithAssertions, IntegrationTest.Timeout( 2f ), IntegrationTest.DynamicTest( "Game" )]
	public class StatisticEncoderTest : MonoBehaviour
	{
		void Start()
		{
			EmptyTest();
			RandomFullTest();
			OneTest();
			IntegrationTest.Pass( gameObject );
		}

		private void EmptyTest()
		{
			// An empty state must decode to empty Frags and Deaths, not just match in size.
			var b = new Assets.Network.BitUtils.BitBuffer( 1024 );
			var state = new StatisticState();
			DataEncoder.Instance.WriteTo( b, state );
			Debug.Log( b.ToBinaryString() );
			var writedSize = b.GetOffset();
			b.ResetOffset();
			var decodedState = ( StatisticState ) DataEncoder.Instance.ReadFrom( b );
			var readSize = b.GetOffset();
			IntegrationTest.Assert( writedSize == readSize, String.Format( "writed({0}) and read({1}) size not equal!", writedSize, readSize ) );
			IntegrationTest.Assert( decodedState.Frags.Count == 0, string.Format( "frags expcted to be 0, but {0}", decodedState.Frags.Count ) );
			IntegrationTest.Assert( decodedState.Deaths.Count == 0, string.Format( "death expcted to be 0, but {0}", decodedState.Deaths.Count ) );
		}

		private void OneTest()
		{
			var b = new Assets.Network.BitUtils.BitBuffer( 1024 );
			var state = new StatisticState();
			// Two AddFrags calls with one-entry maps; after decoding, the test expects 3 frags and
			// 0 deaths stored under id 2.
			state.AddFrags( 1, new System.Collections.Generic.Dictionary<int, int>()
			{
				{2, 0}
			} );
			state.AddFrags( 2, new System.Collections.Generic.Dictionary<int, int>()
			{
				{1, 3}
			} );
			DataEncoder.Instance.WriteTo( b, state );
			Debug.Log( b.ToBinaryString() );
			var writedSize = b.GetOffset();
			b.ResetOffset();
			var decodedState = ( StatisticState ) DataEncoder.Instance.ReadFrom( b );
			var readSize = b.GetOffset();
			IntegrationTest.Assert( writedSize == readSize, String.Format( "writed({0}) and read({1}) size not equal!", writedSize, readSize ) );
			IntegrationTest.Assert( decodedState.Frags[2] == 3, string.Format( "frags expcted to be 3, but {0}", decodedState.Frags[2] ) );
			IntegrationTest.Assert( decodedState.Deaths[2] == 0, string.Format( "death expcted to be 0, but {0}", decodedState.Deaths[2] ) );
		}

		private void RandomFullTest()
		{
			var b = new Assets.Network.BitUtils.BitBuffer( 1024 );
			var state = new StatisticState();
			// Each map has keys from 1 to 16 and values from 0 to 63, and is passed to AddFrags
			// for ids 1 to 16.
			var d1 = GetRandomMap( 16 );
			var d2 = GetRandomMap( 16 );
			var d3 = GetRandomMap( 16 );
			var d4 = GetRandomMap( 16 );
			var d5 = GetRandomMap( 16 );
			var d6 = GetRandomMap( 16 );
			var d7 = GetRandomMap( 16 );
			var d8 = GetRandomMap( 16 );
			var d9 = GetRandomMap( 16 );
			var d10 = GetRandomMap( 16 );
			var d11 = GetRandomMap( 16 );
			var d12 = GetRandomMap( 16 );
			var d13 = GetRandomMap( 16 );
			var d14 = GetRandomMap( 16 );
			var d15 = GetRandomMap( 16 );
			var d16 = GetRandomMap( 16 );
			state.AddFrags( 1, d1 );
			state.AddFrags( 2, d2 );
			state.AddFrags( 3, d3 );
			state.AddFrags( 4, d4 );
			state.AddFrags( 5, d5 );
			state.AddFrags( 6, d6 );
			state.AddFrags( 7, d7 );
			state.AddFrags( 8, d8 );
			state.AddFrags( 9, d9 );
			state.AddFrags( 10, d10 );
			state.AddFrags( 11, d11 );
			state.AddFrags( 12, d12 );
			state.AddFrags( 13, d13 );
			state.AddFrags( 14, d14 );
			state.AddFrags( 15, d15 );
			state.AddFrags( 16, d16 );

			DataEncoder.Instance.WriteTo( b, state );
			Debug.Log( b.ToBinaryString() );
			var writedSize = b.GetOffset();

			b.ResetOffset();
			var decodedState = ( StatisticState ) DataEncoder.Instance.ReadFrom( b );
			var readSize = b.GetOffset();

			IntegrationTest.Assert( writedSize == readSize, String.Format( "writed({0}) and read({1}) size not equal!", writedSize, readSize ) );

			// The decoded table may hold fewer entries than the original. Its expected size is the
			// smaller of the limit from GetMaxPlayer and the written count; for example, 16
			// entries with a limit of 8 gives 8.
			IntegrationTest.Assert( Math.Min( GetMaxPlayer(), state.Frags.Count ) == decodedState.Frags.Count, String.Format( "writed frags count({0}) and read({1}) not equal!", Math.Min( GetMaxPlayer(), state.Frags.Count ), decodedState.Frags.Count ) );

			// Only entries present after decoding are compared, so entries dropped by that limit
			// are not checked.
			foreach (var pair in decodedState.Frags)
			{
				IntegrationTest.Assert( state.Frags[pair.Key] == pair.Value, String.Format( "Frags cpunt are not equal for id={0}", pair.Key ) );
			}
			foreach (var pair in decodedState.Deaths)
			{
				IntegrationTest.Assert( state.Deaths[pair.Key] == pair.Value, String.Format( "Deaths cpunt are not equal for id={0}", pair.Key ) );
			}
		}

		private System.Collections.Generic.Dictionary<int, int> GetRandomMap( int size )
		{
			var res = new System.Collections.Generic.Dictionary<int, int>();
			for (int i = 0; i < size; i++)
			{
				// Keys are drawn with repeats, so Remove before Add keeps Dictionary.Add from
				// throwing on a duplicate key and lets the later value replace the earlier one. As
				// a result, the map can end up with fewer than size entries.
				int index = UnityEngine.Random.Range( 1, size + 1 );
				res.Remove( index );
				res.Add( index, UnityEngine.Random.Range( 0, 64 ) );
			}
			return res;
		}

		int GetMaxPlayer()
		{
			// In play mode the limit comes from the running NetworkManager singleton; outside play
			// mode it is read from the maxConnections of a CustomNetworkManager found in the
			// scene.
			return UnityEngine.Application.isPlaying ? UnityEngine.Networking.NetworkManager.singleton.maxConnections
				: FindObjectOfType<CustomNetworkManager>().maxConnections;
		}
	}
}
