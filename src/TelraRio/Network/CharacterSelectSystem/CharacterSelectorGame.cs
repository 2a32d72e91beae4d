/*
 * Character selector that fills Content with one pooled button per CharacterType value and sets
 * each button's state: the player's own type from StatsProfile is Selected, the type being shown
 * is Pointer, and all others are Idle. The pointer, model and skin hooks do nothing here.
 */
using TelraRio.Character.Stats;
using System;
using System.Collections.Generic;
using UnityEngine;
using TelraRio.Character;
using TelraRio.GlobalComponent;

namespace TelraRio.Network.CharacterSelectSystem
{
    public class CharacterSelectorGame : CharacterSelectorBase
    {
        public RectTransform Content;
        public SelectorButton ButtonPrefab;
        
        private readonly List<SelectorButton> initedButtons = new List<SelectorButton>();

        public override void InitCharacterSelector()
        {
            // Returns early while buttons exist, so a second call adds no duplicates;
            // DeInitCharacterSelector empties the list, which allows a rebuild.
            if (initedButtons.Count > 0) return;

            foreach (var characterType in Enum.GetValues(typeof(CharacterType)))
            {
                var button = PoolManager.Instance.GetFromPool(ButtonPrefab);
                button.transform.parent = Content;
                // Assigning transform.parent keeps the world transform, so the local scale is
                // reset to one under a Content that may be scaled.
                button.transform.localScale = Vector3.one;
                button.InitButton(CharacterSelectorManager.Instance.TypeToStuff[(CharacterType)characterType].CharacterPortrait, 
                                  (CharacterType)characterType);
                initedButtons.Add(button);
            }    
        }

	    public override void DeInitCharacterSelector()
        {
            foreach (var button in initedButtons)
            {
                PoolManager.Instance.ReturnToPool(button);
            }
            initedButtons.Clear();
        }

	    public override void UpdateCharacterPointer()
        {
        }

	    public override void SuccessfulSelect()
        {
            UpdateSelectorButtons();
        }

	    /// <summary>
	    /// Calling base first makes CurrentCharacterStuff the new character before the buttons
	    /// refresh.
	    /// </summary>
	    public override void ShowCharacter(CharacterStuff stuff, bool nextCharacter)
	    {
	        base.ShowCharacter(stuff, nextCharacter);
            UpdateSelectorButtons();
	    }

        public override void ChangeShowedModel(float model)
        {
        }

        public override void ChangeSkin(int skinIndex)
        {
        }

        public override void SetSkinIndex(int index)
        {
        }
        
        private void UpdateSelectorButtons()
        {
            // The own type is tested first, so when it is also the shown type that button stays
            // Selected rather than Pointer. SuccessfulSelect also calls this, so ShowCharacter
            // must have run first or CurrentCharacterStuff is null.
            var myCharacterType = (CharacterType)StatsProfile.CharacterType;
            var shownCharacterType = CurrentCharacterStuff.CharacterType;

            foreach (var button in initedButtons)
            {
                if (button.ContainedCharacterType == myCharacterType)
                {
                    button.UpdateButtonState(SelectorButtonState.Selected);
                    continue;
                }

                if (button.ContainedCharacterType == shownCharacterType)
                {
                    button.UpdateButtonState(SelectorButtonState.Pointer);
                    continue;
                }

                button.UpdateButtonState(SelectorButtonState.Idle);
            }
        }
    }
}
