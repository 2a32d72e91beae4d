/*
 * Draws one skin row of the store. Init stores the row's colours, its skin and its character, and
 * UpdateItem, which relies on them and so must come after Init, redraws the row from the client's
 * owned items and the selector's current skin.
 */
using System;
using TelraRio.Character.Stats;
using TelraRio.Network.CharacterSelectSystem;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One skin row in the store: name, price until owned, and the shown and equipped marks.
/// </summary>
public class SkinItem : MonoBehaviour
{
    [Serializable]
    public class SkinItemUiStuff
    {
        public Color IdleColor = Color.white;
        public Color SelectedColor = Color.yellow;
    }

    public Text NameText;
    public Text PriceText;
    public Image Background;
    public GameObject EquippedMark;

    public SkinStuffItem StuffItem { get; private set; }

    private SkinItemUiStuff uiStuff;
    private CharacterStuff characterStuff;

    public void Init(SkinItemUiStuff ui, SkinStuffItem item, CharacterStuff stuff)
    {
        uiStuff = ui;
        StuffItem = item;
        characterStuff = stuff;
    }

    public void UpdateItem(int index)
    {
        // A skin counts as owned when the client's local collection has its id. An owned skin
        // shows no price.
        bool owned = Stuff.Singletone.LockalStuffOnClient.Exist(StuffItem.Id);
        if (NameText)
            NameText.text = StuffItem.MainInfo.name;
        if (PriceText)
            PriceText.text = owned ? string.Empty : StuffItem.PriceString;
        if (Background)
            Background.color = index == CharacterSelectorManager.Instance.CurrentSkinIndex ? uiStuff.SelectedColor : uiStuff.IdleColor;
        if (EquippedMark)
            EquippedMark.SetActive(owned && index == characterStuff.GetSkinId(StatsProfile.GetCharacterSkinIndex(characterStuff.CharacterType)));
    }
}
