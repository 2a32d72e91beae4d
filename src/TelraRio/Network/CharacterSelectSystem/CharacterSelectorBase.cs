/*
 * Abstract base for character selectors: ShowCharacter records the CharacterStuff to show and then
 * refreshes the pointer and info panel, while Awake puts the component in the static Instance, so
 * the last one to wake replaces any earlier one.
 */
using UnityEngine;

namespace TelraRio.Network.CharacterSelectSystem
{
	public abstract class CharacterSelectorBase : MonoBehaviour
	{
		public static CharacterSelectorBase Instance = null;
		
		public InfoPanel CharacterInfoPanel;

		protected CharacterStuff CurrentCharacterStuff = null;
		
		public abstract void InitCharacterSelector();
		public abstract void DeInitCharacterSelector();
		public abstract void UpdateCharacterPointer();
		public abstract void SuccessfulSelect();
		public abstract void ChangeShowedModel(float model);
		public abstract void ChangeSkin(int skinIndex);
		public abstract void SetSkinIndex(int index);

		public virtual void ShowCharacter(CharacterStuff stuff, bool nextCharacter)
		{
			CurrentCharacterStuff = stuff;
			UpdateCharacterPointer();
			UpdateInfoPanel();
		}

		/// <summary>
		/// Reads CurrentCharacterStuff, which is null until ShowCharacter has run; without an
		/// assigned panel it does nothing.
		/// </summary>
		public void UpdateInfoPanel()
		{
			if (!CharacterInfoPanel) return;

			CharacterInfoPanel.UpdateInfoPanel(CurrentCharacterStuff.CharacterName, 
			                                   CurrentCharacterStuff.CharacterPortrait, 
			                                   InfoFieldParametrs.CharacterStatsToInfoFieldParametrs(CurrentCharacterStuff.Stats));
		}

		protected virtual void Awake()
		{
			Instance = this;	
		}
	}
}
