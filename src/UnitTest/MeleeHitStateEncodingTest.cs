/*
 * Round-trips MeleeHitState values through a MeleeHitEncodingAdapter found in the scene, not
 * through DataEncoder. Three fixed cases cover the low extremes, the adapter's default entity and
 * the high extremes: owner 255, attack state 55 and weapon type 7. Fifty random cases follow,
 * drawn from the same ranges. Test writes each state, rewinds, reads it back, asserts equal write
 * and read offsets, and compares the three fields numerically with a tolerance of 1.0.
 */
using UnityEngine;
using System;

namespace UnitTest
{
	[IntegrationTest.DynamicTestAttribute("Game")]
	[IntegrationTest.SucceedWithAssertions]
	[IntegrationTest.TimeoutAttribute(2.0f)]
	[IntegrationTest.IgnoreAttribute]
	public class MeleeHitStateEncodingTest : MonoBehaviour
	{
		/// <summary>
		/// Set in Start and used by Test, so Start must run the lookup before any call to Test.
		/// </summary>
		Network.MeleeHitEncodingAdapter encodingAdapter;

		#region Monobehaviour Methods

		void Start()
		{
			#region Arrange

			// FindObjectOfType finds the adapter only as a component in the loaded scene, so the
			// scene must contain one.
			encodingAdapter = FindObjectOfType<Network.MeleeHitEncodingAdapter>();
			TelraRio.Network.MeleeHitState[] states = new TelraRio.Network.MeleeHitState[]
			{
				new TelraRio.Network.MeleeHitState
				{
					// First case: every field is at its low end, with owner 0 and the first named
					// attack and weapon values.
					OwnerId = 0
					, MeleeAttackState = TelraRio.Character.CharacterController.MeleeAttackState.PunchLeft1
					, MeleeWeaponType = TelraRio.Weapon.MeleeWeapon.MeleeWeaponType.Hand
				},
				encodingAdapter.GetDefaultStateEntity() as TelraRio.Network.MeleeHitState,
				new TelraRio.Network.MeleeHitState
				{
					OwnerId = byte.MaxValue
					, MeleeAttackState = (TelraRio.Character.CharacterController.MeleeAttackState)55
					, MeleeWeaponType = (TelraRio.Weapon.MeleeWeapon.MeleeWeaponType)7
				}
			};

			#endregion

			foreach (TelraRio.Network.MeleeHitState state in states) {
				Test(state);
			}

			#region Act

			// Integer Random.Range excludes its maximum, so OwnerId is 0..255, attack state 0..55
			// and weapon type 0..7, the same bounds as the third fixed case.
			for (int i = 0; i < 50; i++) {
				TelraRio.Network.MeleeHitState state = new TelraRio.Network.MeleeHitState
				{
					OwnerId = UnityEngine.Random.Range(0, byte.MaxValue + 1)
					, MeleeAttackState = (TelraRio.Character.CharacterController.MeleeAttackState)(UnityEngine.Random.Range(0, 56))
					, MeleeWeaponType = (TelraRio.Weapon.MeleeWeapon.MeleeWeaponType)(UnityEngine.Random.Range(0, 8))
				};

				Test(state);
			}

			IntegrationTest.Pass(gameObject);

			#endregion
		}

		/// <summary>
		/// Encodes one state into a fresh buffer with the shared adapter, rewinds, decodes, and
		/// compares the write and read offsets before the field values.
		/// </summary>
		private void Test(TelraRio.Network.MeleeHitState original) {

			Assets.Network.BitUtils.BitBuffer buffer = new Assets.Network.BitUtils.BitBuffer();
			encodingAdapter.WriteTo(buffer, original);

			int writed = buffer.GetOffset();

			// Reset buffer
			buffer.ResetOffset();

			// Act

			TelraRio.Network.MeleeHitState decoded = encodingAdapter.ReadFrom(buffer) as TelraRio.Network.MeleeHitState;

			int read = buffer.GetOffset();
			// Equal offsets show the adapter read back exactly what it wrote.
			UnitTestHelper.AssertFormat(writed == read, string.Format("read({0}) and writed({1}) not equal", read, writed));

			// Assert

			UnitTestHelper.DecodeAssert(original.OwnerId, decoded.OwnerId, 1.0f, "Owner Id");
			// Enums are cast to int so DecodeAssert compares them as numbers with the same 1.0
			// tolerance as OwnerId.
			UnitTestHelper.DecodeAssert((int)original.MeleeAttackState, (int)decoded.MeleeAttackState, 1.0f, "Attack state");
			UnitTestHelper.DecodeAssert((int)original.MeleeWeaponType, (int)decoded.MeleeWeaponType, 1.0f, "Melee weapon type");
		}

		#endregion
	}
}
