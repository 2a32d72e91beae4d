/*
 * Builds 250 random SmartNPCState values, each with nested input and attack state, and round-trips
 * each one through DataEncoder with a fresh BitBuffer. For every state it checks three things.
 * Reading must consume exactly as many bits as writing produced. IDs and enum fields must decode
 * exactly. Positions, rotation and input vectors must decode within the tolerance constants at the
 * bottom of the class. Pass is called only after the loop finishes all 250 states.
 */
using System;
using Assets.Network.BitUtils;
using TelraRio.Character;
using TelraRio.Enemy;
using TelraRio.Network;
using TelraRio.Weapon;
using UnityEngine;
using CharacterController = TelraRio.Character.CharacterController;

namespace UnitTest
{
	[IntegrationTest.DynamicTest("Game")]
	[IntegrationTest.Ignore]
	[IntegrationTest.Timeout(5f)]
	[IntegrationTest.SucceedWithAssertions]
	public class SmartNPCStateEncodingTest : MonoBehaviour
	{
		void Start()
		{
			//random tests
			for(var i = 0; i < 250; ++i)
			{
				// The nested Input, SmartInput and AttackState objects are created before any of
				// their fields are set below.
				var testedState = new SmartNPCState();
				testedState.Input = new NPCInput(BaseNPC.NPCControllerType.Smart);
				testedState.Input.SmartInput = new SmartHumanoidAnimationController.Input();
				testedState.Input.SmartInput.AttackState = new CharacterController.AttackState();

				// Id and Increment come from the loop counter, so they cover 0..249. That fits
				// within the byte range of Increment without wrapping.
				testedState.Id = (ushort) i;
				testedState.Increment = (byte) i;
				
				// Integer arguments select the int overload of Random.Range, so each coordinate is
				// a whole number and the upper bound is excluded: x and z fall in -500..499 and y
				// in -100..99.
				testedState.Position = new Vector3
				{
					x = UnityEngine.Random.Range(-500, 500),
					y = UnityEngine.Random.Range(-100, 100),
					z = UnityEngine.Random.Range(-500, 500),
				};
				testedState.Rotation = UnityEngine.Random.rotation;
				
				// Each component is drawn separately in -1..1, so the vector is not normalized and
				// its length can reach about 1.73.
				testedState.Input.SmartInput.InputMove = new Vector3
				{
					x = UnityEngine.Random.Range(-1f, 1f),
					y = UnityEngine.Random.Range(-1f, 1f),
					z = UnityEngine.Random.Range(-1f, 1f),
				};
				testedState.Input.SmartInput.CamMove = new Vector3
				{
					x = UnityEngine.Random.Range(-1f, 1f),
					y = UnityEngine.Random.Range(-1f, 1f),
					z = UnityEngine.Random.Range(-1f, 1f)
				};
				// With int arguments Range excludes its upper bound, hence the +1, so the type can
				// be any value from DeadBody through Mannequin inclusive. The same pattern picks
				// the attack states and weapon types below.
				testedState.Input.ControllerType = (BaseNPC.NPCControllerType)UnityEngine.Random.Range((int)BaseNPC.NPCControllerType.DeadBody, (int)BaseNPC.NPCControllerType.Mannequin + 1);

				// LookPos stays within 10 units of Position on each axis.
				testedState.Input.SmartInput.LookPos = new Vector3
				{
					x = UnityEngine.Random.Range(-10f, 10f) + testedState.Position.x,
					y = UnityEngine.Random.Range(-10f, 10f) + testedState.Position.y,
					z = UnityEngine.Random.Range(-10f, 10f) + testedState.Position.z
				};
				testedState.Input.SmartInput.AttackState.MeleeAttackState = (CharacterController.MeleeAttackState)UnityEngine.Random.Range((int)CharacterController.MeleeAttackState.NoState, (int)CharacterController.MeleeAttackState.HardRangedMeleeMiss + 1);
				testedState.Input.SmartInput.AttackState.RangedAttackState = (CharacterController.RangedAttackState)UnityEngine.Random.Range((int)CharacterController.RangedAttackState.NoState, (int)CharacterController.RangedAttackState.HardRangedFireAndReload + 1);
				testedState.Input.SmartInput.AttackState.RangedWeaponType = (RangedWeaponType)UnityEngine.Random.Range((int) RangedWeaponType.Pistol, (int)RangedWeaponType.Taser + 1);
				testedState.Input.SmartInput.AttackState.MeleeWeaponType = (MeleeWeapon.MeleeWeaponType) UnityEngine.Random.Range((int) MeleeWeapon.MeleeWeaponType.Regular, (int) MeleeWeapon.MeleeWeaponType.Sword + 1);
				
				var buffer = new BitBuffer();
				DataEncoder.Instance.WriteTo(buffer, testedState);
				// The bit count is recorded before rewinding so it can be compared with the bits
				// the read consumes. A mismatch means the writer and reader disagree on the
				// layout.
				int writedSize = buffer.GetOffset();

				buffer.ResetOffset();
				var decodedState = (SmartNPCState) DataEncoder.Instance.ReadFrom(buffer);

				int readedSize = buffer.GetOffset();
				IntegrationTest.Assert(writedSize == readedSize, $"writed({writedSize}) and read({readedSize}) size not equal!");
				IntegrationTest.Assert(testedState.Id == decodedState.Id, "Id not decoded");
				IntegrationTest.Assert(testedState.Increment == decodedState.Increment, "Increment not decoded");
				IntegrationTest.Assert(Vector3.Distance(testedState.Position, decodedState.Position ) < PositionMaxError, "Position not decoded");
				// Quaternion.Angle is in degrees, so the rotation may differ by at most sqrt(3) ×
				// 0.04 ≈ 0.069 degrees.
				IntegrationTest.Assert(Quaternion.Angle(testedState.Rotation, decodedState.Rotation) < Mathf.Sqrt(3) * RotationMaxError, "Rotation not decoded");
				IntegrationTest.Assert(Vector3.Distance(testedState.Input.SmartInput.InputMove, decodedState.Input.SmartInput.InputMove) < InputMoveMaxError, "InputMove not decoded");
				IntegrationTest.Assert(Vector3.Distance(testedState.Input.SmartInput.LookPos, decodedState.Input.SmartInput.LookPos) < LookPosMaxError, "LookPos not decoded " + Vector3.Distance(testedState.Input.SmartInput.LookPos, decodedState.Input.SmartInput.LookPos));
				IntegrationTest.Assert(Vector3.Distance(testedState.Input.SmartInput.CamMove, decodedState.Input.SmartInput.CamMove) < CamMovMaxError, "CamMove not decoded");
				IntegrationTest.Assert(testedState.Input.SmartInput.AttackState.MeleeAttackState == decodedState.Input.SmartInput.AttackState.MeleeAttackState, "MeleeAttackState not decoded");
				IntegrationTest.Assert(testedState.Input.SmartInput.AttackState.RangedAttackState == decodedState.Input.SmartInput.AttackState.RangedAttackState, "RangedAttackState not decoded");
				IntegrationTest.Assert(testedState.Input.SmartInput.AttackState.RangedWeaponType == decodedState.Input.SmartInput.AttackState.RangedWeaponType, "RangedWeaponType not decoded");
				IntegrationTest.Assert(testedState.Input.SmartInput.AttackState.MeleeWeaponType == decodedState.Input.SmartInput.AttackState.MeleeWeaponType, "MeleeWeaponType not decoded");
			}

			IntegrationTest.Pass(gameObject);
		}

		/// <summary>
		/// These are the tolerances for the lossy fields. Positions are compared by distance, so
		/// 0.5 bounds the combined error across all three axes.
		/// </summary>
		private const float PositionMaxError = 0.5f;
		private const float RotationMaxError = 0.04f;

		private const float InputMoveMaxError = 0.1f;
		private const float CamMovMaxError = 0.1f;

		/// <summary>
		/// LookPos has by far the loosest bound: 50 units, against 0.5 for Position.
		/// </summary>
		private const float LookPosMaxError = 50f;
	}
}
