/*
 * Shows one entry of a character-select grid: a portrait, the character type it stands for, and an
 * outline tinted white, yellow or green for the idle, pointed-at and selected states. A click goes
 * to the CharacterSelectorManager singleton, which shows the character on the first click and
 * selects it when the button's character is already the one being shown.
 */
namespace TelraRio.Network.CharacterSelectSystem
{
    using TelraRio.Character;
    using UnityEngine;
    using UnityEngine.UI;

    public class SelectorButton : MonoBehaviour
    {
        public CharacterType ContainedCharacterType { get; private set; }

        public Image Portrait;
        public Image Outline;

        private SelectorButtonState currentState;

        public void InitButton(Sprite newPortraitSprite, CharacterType characterType)
        {
            this.Portrait.sprite = newPortraitSprite;
            this.ContainedCharacterType = characterType;
            UpdateButtonState(SelectorButtonState.Idle);
        }

        public void UpdateButtonState(SelectorButtonState newState)
        {
            // Asking for the state the button already has does nothing, so the outline is
            // recolored only when the state changes.
            if (newState == this.currentState)
            {
                return;
            }

            switch (newState)
            {
                case SelectorButtonState.Idle:
                    this.Outline.color = Color.white;
                    break;
                case SelectorButtonState.Pointer:
                    this.Outline.color = Color.yellow;
                    break;
                case SelectorButtonState.Selected:
                    this.Outline.color = Color.green;
                    break;
            }

            currentState = newState;
        }

        public void OnClick()
        {
            // The first click on a character previews it, and a second click on the same one
            // confirms it.
            if (CharacterSelectorManager.Instance.CurrentCharacterType == this.ContainedCharacterType)
            {
                CharacterSelectorManager.Instance.SelectCurrentCharacter();
            }
            else
            {
                CharacterSelectorManager.Instance.ShowCharacter(this.ContainedCharacterType, true);
            }
        }
    }
}
