/*
 * Carries a name, maximum and current value for one stat bar, and converts character stats or a
 * ranged weapon into fixed three-entry arrays for InfoPanel.
 */
using TelraRio.Weapon;
using System.Collections.Generic;

namespace TelraRio.Network.CharacterSelectSystem
{
	public class InfoFieldParametrs
	{
		public string FieldName;

		public float MaxValue;

		public float CurrentValue;

		public static InfoFieldParametrs[] CharacterStatsToInfoFieldParametrs(CharacterStuff.CharacterStats characterStats)
		{
			// Character stats share a scale of 10, so Health 7 fills 7/10 of its bar.
			return new List<InfoFieldParametrs>
			{
				new InfoFieldParametrs
				{
					FieldName = "Health",
					CurrentValue = characterStats.Health,
					MaxValue = 10f
				},
				new InfoFieldParametrs
				{
					FieldName = "Damage",
					CurrentValue = characterStats.Damage,
					MaxValue = 10f
				},
				new InfoFieldParametrs
				{
					FieldName = "Speed",
					CurrentValue = characterStats.Speed,
					MaxValue = 10f
				}
			}.ToArray();
		}

		public static InfoFieldParametrs[] RangedWeaponToInfoFieldParametrs(RangedWeapon rangedWeapon)
		{
			// Attack Speed is inverted from delay: a 0.5 delay shows 1.0 of 1.5, and a delay of
			// 1.5 or more gives zero or less.
			return new List<InfoFieldParametrs>
			{
				new InfoFieldParametrs
				{
					FieldName = "Damage",
					CurrentValue = rangedWeapon.Damage,
					MaxValue = 100f
				},
				new InfoFieldParametrs
				{
					FieldName = "Attack Speed",
					CurrentValue = 1.5f - rangedWeapon.AttackDelay,
					MaxValue = 1.5f
				},
				new InfoFieldParametrs
				{
					FieldName = "Ammo Capacity",
					CurrentValue = rangedWeapon.AmmoCartridgeCapacity,
					MaxValue = 50f
				}
			}.ToArray();
		}
	}
}
