/*
 * Keeps each character type's configured data and skins, and drives a CharacterSelectorBase to
 * show, cycle and select characters and skins. Awake registers CharactersInfos into TypeToStuff
 * and loads store skins sorted by exp. Start takes the selector and, when off the network scene,
 * calls InitCharacterSelector, which shows the character and skin saved in StatsProfile. Next and
 * Prev step through CharacterType values with wraparound, skipping types the client lacks, while
 * SelectCurrentCharacter writes the shown choice back to StatsProfile. A skin index is a position
 * in the sorted CharacterSkins array, and skin item ids map to it through CharacterSkinsToId.
 */
using TelraRio.Character;
using TelraRio.Character.Stats;
using TelraRio.GlobalComponent;
using TelraRio.Weapon;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TelraRio.Network.CharacterSelectSystem
{
	[Serializable]
	public class CharacterStuff
	{
		[Serializable]
		public class CharacterStats
		{
			public int Damage;

			public int Speed;

			public int Health;
		}

		public string CharacterName;

		public CharacterType CharacterType;

		public Sprite CharacterPortrait;

		public GameObject CharacterModel;

		public RangedWeapon MainWeapon;

		public RangedWeapon AltWeapon;

		public AudioClip SoundOnSelect;

		public CharacterStats Stats;

		public SkinStuffItem[] CharacterSkins;

		/// <summary>
		/// Maps a skin item id to its position in CharacterSkins, and is valid only for the order
		/// left by SortSkinForExp.
		/// </summary>
		public Dictionary<int, int> CharacterSkinsToId;

		/// <summary>
		/// Returns 0 when the map is not built yet or the id is absent, so an unknown skin falls
		/// back to the lowest-exp skin.
		/// </summary>
		public int GetSkinId(int id)
		{
			if (CharacterSkinsToId == null || !CharacterSkinsToId.ContainsKey(id))
			{
				return 0;
			}
			return CharacterSkinsToId[id];
		}

		public void SortSkinForExp()
		{
			bool swapped = true;
			// The map is rebuilt from scratch so entries from an earlier skin array do not linger;
			// Dictionary.Add throws if two skins share an id.
			CharacterSkinsToId = new Dictionary<int, int>();
			// This is a bubble sort ascending by MainInfo.exp that stops after a pass with no
			// swaps, and equal exp keeps its order. For example, exp [30,10,20] becomes [10,20,30]
			// in the first pass, and the second pass swaps nothing and ends.
			for (int i = 1; i <= this.CharacterSkins.Length - 1 && swapped; i++)
			{
				swapped = false;
				for (int j = 0; j < this.CharacterSkins.Length - 1; j++)
				{
					if (this.CharacterSkins[j + 1].MainInfo.exp < this.CharacterSkins[j].MainInfo.exp)
					{
						SkinStuffItem skinStuffItem = this.CharacterSkins[j];
						this.CharacterSkins[j] = this.CharacterSkins[j + 1];
						this.CharacterSkins[j + 1] = skinStuffItem;
						swapped = true;
					}
				}
			}
			for (int k = 0; k < this.CharacterSkins.Length; k++)
			{
				CharacterSkinsToId.Add(this.CharacterSkins[k].MainInfo.id, k);
			}
		}
	}

	public class CharacterSelectorManager : MonoBehaviour
	{
		/// <summary>
		/// Set in Awake, so the last instance to wake is the one reached.
		/// </summary>
		public static CharacterSelectorManager Instance
		{
			get;
			private set;
		}

		public int CurrentSkinIndex
		{
			get
			{
				return currentSkinIndex;
			}
		}

		public CharacterType CurrentCharacterType
		{
			get
			{
				// Throws until ShowCharacter has set currentCharacterStuff.
				return currentCharacterStuff.CharacterType;
			}
		}

		public int CurrentCharacterTypeIndex
		{
			get
			{
				return (int)currentCharacterStuff.CharacterType;
			}
		}

		public Action OnCharacterTypeSelect;

		/// <summary>
		/// Filled in Awake, and a duplicate CharacterType in CharactersInfos makes Add throw.
		/// </summary>
		public Dictionary<CharacterType, CharacterStuff> TypeToStuff = new Dictionary<CharacterType, CharacterStuff>();


		public CharacterStuff[] CharactersInfos;

		private CharacterStuff currentCharacterStuff;

		protected CharacterSelectorBase currentCharacterSelector;

		private int currentSkinIndex;

		/// <summary>
		/// The int overload of Random.Range excludes its maximum, so with five names the result is
		/// 1 to 4 and 0 is never returned.
		/// </summary>
		public static CharacterType GetRandomType()
		{
			int maxExclusive = Enum.GetNames(typeof(CharacterType)).Length;
			return (CharacterType)UnityEngine.Random.Range(1, maxExclusive);
		}

		/// <summary>
		/// Reads StatsProfile.CharacterItemId, and if no item has that id it writes the first
		/// PersonageStuffItems entry's id back to the profile before looking up the type.
		/// </summary>
		private CharacterType GetCharacterTypeById(int CharacterItemId)
		{
			if (Stuff.Singletone.AllStuff.GetItemById<CharacterStuffItem>(StatsProfile.CharacterItemId) == null)
			{
				CharacterStuffItem characterStuffItem = Stuff.Singletone.AllStuff.PersonageStuffItems[0];
				StatsProfile.CharacterItemId = characterStuffItem.Id;
			}
			return Stuff.Singletone.AllStuff.GetItemById<CharacterStuffItem>(StatsProfile.CharacterItemId).CharacterType;
		}

		/// <summary>
		/// The saved skin index goes to the selector before ShowCharacter, so the model first
		/// appears with that skin.
		/// </summary>
		public void InitCharacterSelector()
		{
			currentCharacterSelector.InitCharacterSelector();
			CharacterType characterType = GetCharacterTypeById(StatsProfile.CharacterItemId);
			currentSkinIndex = TypeToStuff[characterType].GetSkinId(StatsProfile.SkinItemId);
			currentCharacterSelector.SetSkinIndex(currentSkinIndex);
			ShowCharacter(characterType, true);
		}

		public void DeInitCharacterSelector()
		{
			currentCharacterSelector.DeInitCharacterSelector();
		}

		public void SelectCurrentCharacter()
		{
			// Acts only if the shown type or skin index differs from the saved one, so reselecting
			// the saved choice does nothing.
			if ((int)GetCharacterTypeById(StatsProfile.CharacterItemId) != CurrentCharacterTypeIndex || GetSkinId(GetCharacterTypeById(StatsProfile.CharacterItemId)) != currentSkinIndex)
			{
				int characterItemId = Stuff.Singletone.AllStuff.GetPersonageByType((CharacterType)CurrentCharacterTypeIndex).Id;
				// Use 0 when the character has no skins, where currentSkinIndex would not index
				// anything.
				int skinItemId = (currentCharacterStuff.CharacterSkins.Length > 0) ? currentCharacterStuff.CharacterSkins[currentSkinIndex].MainInfo.id : 0;
				// Each id is saved only if the client owns the item, but the event and selector
				// callbacks below still run either way.
				if (Stuff.Singletone.LockalStuffOnClient.Exist(characterItemId))
				{
					StatsProfile.CharacterItemId = Stuff.Singletone.AllStuff.GetPersonageByType((CharacterType)CurrentCharacterTypeIndex).Id;
				}
				if (currentCharacterStuff.CharacterSkins.Length > 0 && Stuff.Singletone.LockalStuffOnClient.Exist(skinItemId))
				{
					StatsProfile.SetChracterSkinIndex(CurrentCharacterTypeIndex, skinItemId);
					StatsProfile.SkinItemId = skinItemId;
				}
				if (OnCharacterTypeSelect != null)
				{
					OnCharacterTypeSelect();
				}
				currentCharacterSelector.UpdateCharacterPointer();
				currentCharacterSelector.SuccessfulSelect();
			}
		}

		public void ShowCharacter(CharacterType newType, bool nextCharacter)
		{
			currentCharacterStuff = TypeToStuff[newType];
			currentCharacterSelector.ShowCharacter(currentCharacterStuff, nextCharacter);
		}

		public void NextCharacter()
		{
			CharacterType nextType = GetNextType((CharacterType)CurrentCharacterTypeIndex, true);
			ChangeCharacter(nextType, true);
		}

		public void PrevCharacter()
		{
			CharacterType nextType = GetNextType((CharacterType)CurrentCharacterTypeIndex, false);
			ChangeCharacter(nextType, false);
		}

		public void ChangeShowedModel(float index)
		{
			currentCharacterSelector.ChangeShowedModel(index);
		}

		public void ChangeSkinButton()
		{
			// Wraps to the first skin, so with 3 skins index 2 goes to 0, and with no skins
			// Length-1 is -1 so the result is 0.
			int skinIndex = (currentSkinIndex + 1 > currentCharacterStuff.CharacterSkins.Length - 1) ? 0 : (currentSkinIndex + 1);
			ChangeSkin(skinIndex);
		}

		public void ChangeSkinButton(int index)
		{
			// Any out-of-range index, including a negative one, becomes 0.
			int skinIndex = (index >= 0 && index <= currentCharacterStuff.CharacterSkins.Length - 1) ? index : 0;
			ChangeSkin(skinIndex);
		}

		/// <summary>
		/// Groups store skins by ForCharacter and drops types missing from TypeToStuff. Types with
		/// no store skins keep their inspector array, and every entry is then re-sorted.
		/// </summary>
		private void InitCharacterSkins()
		{
			Dictionary<CharacterType, List<SkinStuffItem>> skinsByCharacter = new Dictionary<CharacterType, List<SkinStuffItem>>();
			foreach (SkinStuffItem skin in Stuff.Singletone.GetItemsForStoreView<SkinStuffItem>())
			{
				if (!skinsByCharacter.ContainsKey(skin.ForCharacter))
				{
					skinsByCharacter.Add(skin.ForCharacter, new List<SkinStuffItem>());
				}
				skinsByCharacter[skin.ForCharacter].Add(skin);
			}
			using (Dictionary<CharacterType, List<SkinStuffItem>>.Enumerator enumerator = skinsByCharacter.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					KeyValuePair<CharacterType, List<SkinStuffItem>> current = enumerator.Current;
					if (TypeToStuff.ContainsKey(current.Key))
					{
						TypeToStuff[current.Key].CharacterSkins = current.Value.ToArray();
					}
				}
			}
			foreach (CharacterStuff characterStuff in CharactersInfos)
			{
				characterStuff.SortSkinForExp();
			}
		}

		/// <summary>
		/// Steps from CurrentCharacterTypeIndex, the shown type. True goes up and wraps to 0 after
		/// the last value, while false goes down and wraps to the last.
		/// </summary>
		private void NextType(ref CharacterType type, bool left)
		{
			if (left)
			{
				type = (CharacterType)((CurrentCharacterTypeIndex + 1 > Enum.GetValues(typeof(CharacterType)).Length - 1) ? 0 : (CurrentCharacterTypeIndex + 1));
			}
			else
			{
				type = (CharacterType)((CurrentCharacterTypeIndex - 1 < 0) ? (Enum.GetValues(typeof(CharacterType)).Length - 1) : (CurrentCharacterTypeIndex - 1));
			}
		}

		private CharacterType GetNextType(CharacterType type, bool left)
		{
			CharacterType target = type;
			NextType(ref target, left);
			return SkipNotExisType(target, left);
		}

		/// <summary>
		/// Checks up to count+1 types. If none exist for the client, the type returned is one step
		/// past the starting one, e.g. with 3 types starting at 1 going up it ends on 2.
		/// </summary>
		private CharacterType SkipNotExisType(CharacterType type, bool left)
		{
			int triedTypes = 0;
			while (true)
			{
				if (triedTypes <= Enum.GetValues(typeof(CharacterType)).Length)
				{
					triedTypes++;
					if (Stuff.Singletone.PersonageExistForClient(type))
					{
						break;
					}
					if (left)
					{
						type = (CharacterType)(((int)type + 1 > Enum.GetValues(typeof(CharacterType)).Length - 1) ? 0 : ((int)type + 1));
					}
					else
					{
						type = (CharacterType)(((int)type - 1 < 0) ? (Enum.GetValues(typeof(CharacterType)).Length - 1) : ((int)type - 1));
					}
					continue;
				}
				break;
			}
			return type;
		}

		/// <summary>
		/// Must run before Start, because InitCharacterSelector reads TypeToStuff and sorted skins.
		/// </summary>
		private void Awake()
		{
			Instance = this;
			foreach (CharacterStuff characterStuff in CharactersInfos)
			{
				TypeToStuff.Add(characterStuff.CharacterType, characterStuff);
			}
			InitCharacterSkins();
		}

		protected virtual void Start()
		{
			currentCharacterSelector = CharacterSelectorBase.Instance;
			// On the network scene the selector is not initialised here, and InitCharacterSelector
			// must be called elsewhere.
			if (!ConnectManager.Instance.IsOnNetScene)
			{
				InitCharacterSelector();
			}
		}

		/// <summary>
		/// Only updates the shown skin, and StatsProfile changes only through
		/// SelectCurrentCharacter.
		/// </summary>
		private void ChangeSkin(int skinIndex)
		{
			currentSkinIndex = skinIndex;
			currentCharacterSelector.ChangeSkin(currentSkinIndex);
		}

		/// <summary>
		/// Turns the skin item id stored for this type in StatsProfile into a position in the
		/// sorted skin array, giving 0 for unknown ids.
		/// </summary>
		private int GetSkinId(CharacterType characterType)
		{
			int skinId = TypeToStuff[characterType].GetSkinId(StatsProfile.GetCharacterSkinIndex(characterType));
			if (skinId < 0)
			{
				StatsProfile.SetChracterSkinIndex(characterType, TypeToStuff[characterType].CharacterSkins[0].MainInfo.id);
			}
			skinId = TypeToStuff[characterType].GetSkinId(StatsProfile.GetCharacterSkinIndex(characterType));
			return skinId;
		}

		private void ChangeCharacter(CharacterType newCharacterType, bool nextCharacter)
		{
			// Skins are reloaded and re-sorted on every character change before the saved index is
			// read.
			InitCharacterSkins();
			currentSkinIndex = GetSkinId(newCharacterType);
			currentCharacterSelector.SetSkinIndex(currentSkinIndex);
			ShowCharacter(newCharacterType, nextCharacter);
		}
	}
}
