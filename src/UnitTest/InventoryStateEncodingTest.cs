/*
 * Round-trips 255 InventoryState values through the shared DataEncoder and a BitBuffer. For each
 * one it checks that reading stops at the same offset where writing ended. It also checks that the
 * Id and the ammo count, empty flag and item id of the pistol, rifle, grenade and flare-gun slots
 * come back unchanged. Each pass builds a state, writes it, rewinds the same buffer and decodes
 * it, and Pass is reported after the loop ends.
 */
using TelraRio.GlobalComponent;
using TelraRio.Network;
using UnityEngine;

namespace UnitTest
{
	[IntegrationTest.SucceedWithAssertions, IntegrationTest.Timeout( 0.1f ), IntegrationTest.DynamicTest( "Game" )]
	public class InventoryStateEncodingTest : MonoBehaviour
	{
		/// <summary>
		/// Each array here has a low value at index 0 and a high value at index 1. Clamp turns the
		/// loop counter into an index, so i = 0 encodes zeros and every later i encodes 50, 500,
		/// 10, 10 and item id 2.
		/// </summary>
		int[] PistolAmmo = { 0, 50 };
		int[] RifleAmmo = { 0, 500 };
		int[] GrenadeAmmo = { 0, 10 };
		int[] FlareGunAmmo = { 0, 10 };
		int[] itemsId = { 0, 2 };
		InventoryState newState = new InventoryState();
		void Start()
		{
			// 0xFF gives 255 passes, so Id runs from 0 to 254.
			for (int i = 0; i < 0xFF; i++)
			{
				// SlotIsEmpty is true on even i, so the high values are sent with both empty and
				// filled slots; the ability slot is fixed and is not compared after decoding.
				var state = new InventoryState()
				{
					Id = ( ushort )i,
					PistolItemInfo = new WeaponeSingleAmmoInventoryItemInfo()
					{
						AmmoInCartridgeCount = PistolAmmo[Clamp( PistolAmmo, i )],
						ItemId = itemsId[Clamp( itemsId, i )],
						SlotIsEmpty = i % 2 == 0
					},
					RifleItemInfo = new WeaponeInventoryItemInfo()
					{
						AmmoInCartridgeCount = RifleAmmo[Clamp( RifleAmmo, i )],
						ItemId = itemsId[Clamp( itemsId, i )],
						SlotIsEmpty = i % 2 == 0
					},
					GrenadeItemInfo = new WeaponeSingleAmmoInventoryItemInfo()
					{
						AmmoInCartridgeCount = GrenadeAmmo[Clamp( GrenadeAmmo, i )],
						ItemId = itemsId[Clamp( itemsId, i )],
						SlotIsEmpty = i % 2 == 0
					},
					FlareGunItemInfo = new WeaponeInventoryItemInfo()
					{
						AmmoInCartridgeCount = FlareGunAmmo[Clamp( FlareGunAmmo, i )],
						ItemId = itemsId[Clamp( itemsId, i )],
						SlotIsEmpty = i % 2 == 0
					},
					AbilityItemInfo = new AbilityInventoryItemInfo()
					{
						ItemId = 1,
						SlotIsEmpty = false
					}
				};

				// A fresh buffer per pass makes each write start at offset zero.
				var bitBuffer = new Assets.Network.BitUtils.BitBuffer();
				DataEncoder.Instance.WriteTo( bitBuffer, state );

				int writedSize = bitBuffer.GetOffset();
				// Rewinding makes ReadFrom start where WriteTo began; without it the reader would
				// start past the written data.
				bitBuffer.ResetOffset();
				// ReadFrom returns a general type, and the explicit cast throws if the decoded
				// object is not an InventoryState.
				newState = ( InventoryState ) DataEncoder.Instance.ReadFrom( bitBuffer );

				int readSize = bitBuffer.GetOffset();
				IntegrationTest.Assert( writedSize == readSize, string.Format( "writed({0}) and read({1}) size not equal!", writedSize, readSize ) );
				IntegrationTest.Assert( state.Id == newState.Id, "Id not decoded" );

				IntegrationTest.Assert( newState.PistolItemInfo.AmmoInCartridgeCount == state.PistolItemInfo.AmmoInCartridgeCount, "Pistol ammo count not decoded" );
				IntegrationTest.Assert( newState.GrenadeItemInfo.AmmoInCartridgeCount == state.GrenadeItemInfo.AmmoInCartridgeCount, "Grenad ammo count not decoded" );
				IntegrationTest.Assert( newState.RifleItemInfo.AmmoInCartridgeCount == state.RifleItemInfo.AmmoInCartridgeCount, "Rifle ammo count not decoded" );
				IntegrationTest.Assert( newState.FlareGunItemInfo.AmmoInCartridgeCount == state.FlareGunItemInfo.AmmoInCartridgeCount, "Pistol ammo count not decoded" );

				IntegrationTest.Assert( newState.PistolItemInfo.SlotIsEmpty == state.PistolItemInfo.SlotIsEmpty, "Pistol SlotIsEmpty not decoded" );
				IntegrationTest.Assert( newState.GrenadeItemInfo.SlotIsEmpty == state.GrenadeItemInfo.SlotIsEmpty, "Grenad SlotIsEmpty not decoded" );
				IntegrationTest.Assert( newState.RifleItemInfo.SlotIsEmpty == state.RifleItemInfo.SlotIsEmpty, "Rifle SlotIsEmpty not decoded" );
				IntegrationTest.Assert( newState.FlareGunItemInfo.SlotIsEmpty == state.FlareGunItemInfo.SlotIsEmpty, "Pistol SlotIsEmpty not decoded" );

				IntegrationTest.Assert( newState.PistolItemInfo.ItemId == state.PistolItemInfo.ItemId, "Pistol ItemId not decoded" );
				IntegrationTest.Assert( newState.GrenadeItemInfo.ItemId == state.GrenadeItemInfo.ItemId, "Grenad ItemId not decoded" );
				IntegrationTest.Assert( newState.RifleItemInfo.ItemId == state.RifleItemInfo.ItemId, "Rifle ItemId not decoded" );
				IntegrationTest.Assert( newState.FlareGunItemInfo.ItemId == state.FlareGunItemInfo.ItemId, "Pistol ItemId not decoded" );
			}
			IntegrationTest.Pass( gameObject );
		}

		/// <summary>
		/// Mathf.Clamp bounds the counter to a valid index; for example, i = 7 with a length-2
		/// array gives 1.
		/// </summary>
		private int Clamp( int[] array, int value )
		{
			return Mathf.Clamp( value, 0, array.Length - 1 );
		}
	}
}
