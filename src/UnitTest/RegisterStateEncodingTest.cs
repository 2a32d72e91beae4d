/*
 * Round-trips 255 random nicknames in AvatarRegisterState through DataEncoder, checking both
 * offsets and text. Each nickname has PlayerAccountInfoManager.MaxCountLetters characters. The
 * test then checks that Utils.ReadMask recovers the ints passed to Utils.CreateMask.
 */
using System;
using TelraRio;
using TelraRio.Character;
using TelraRio.GlobalComponent;
using TelraRio.Network;
using UnityEngine;

namespace UnitTest
{
	[IntegrationTest.SucceedWithAssertions, IntegrationTest.Timeout( 2f ), IntegrationTest.DynamicTest( "Game" )]
	public class RegisterStateEncodingTest : MonoBehaviour
	{
		/// <summary>
		/// Values for the mask check; ReadMask must return them in this ascending order, because
		/// they are compared index by index.
		/// </summary>
		int[] Ints = { 2, 3, 7, 63 };
		void Start()
		{
			// One state object is reused, and only its NickName is replaced on each pass.
			var state = new AvatarRegisterState() { };
			var newState = new AvatarRegisterState() { };

			//Nick Name character test
			CharacterType[] allItems = ( CharacterType[] ) Enum.GetValues( typeof( CharacterType ) );
			var mask = Utils.CreateMask( Ints );
			for (int i = 0; i < 0xFF; i++)
			{
				state.NickName = TextUtils.RandomString( PlayerAccountInfoManager.MaxCountLetters );
				var b = new Assets.Network.BitUtils.BitBuffer();
				DataEncoder.Instance.WriteTo( b, state );
				var writedSize = b.GetOffset();

				b.ResetOffset();
				newState = ( AvatarRegisterState ) DataEncoder.Instance.ReadFrom( b );
				var readSize = b.GetOffset();

				IntegrationTest.Assert( writedSize == readSize, string.Format( "writed({0}) and read({1}) size not equal!", writedSize, readSize ) );
				IntegrationTest.Assert( state.NickName == newState.NickName, String.Format( "NickName not decoded: {0}", state.NickName ) );
			}

			//Mask test
			var decoded = Utils.ReadMask( Utils.CreateMask( Ints ) );
			IntegrationTest.Assert( Ints.Length == decoded.Length, String.Format( "Mask not decoded" ) );
			for (int i = 0; i < Ints.Length; i++)
			{
				IntegrationTest.Assert( Ints[i] == decoded[i], String.Format( "Mask not decoded" + Ints[i] + " != " + decoded[i] ) );
			}
			IntegrationTest.Pass( gameObject );
		}
	}
}
