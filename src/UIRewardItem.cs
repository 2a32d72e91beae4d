/*
 * Shows one reward entry in the UI, either as an item reward or as a money and experience reward.
 * The item path looks the item up by id in Stuff.Singletone.AllStuff and shows booster text with
 * duration for boost items, otherwise the item's own description. The money and experience path
 * hides that text and shows each amount slot only when its amount is positive. Both paths switch
 * the same sections on or off, so the overload called last decides the layout.
 */
using UnityEngine;
using UnityEngine.UI;
using Assets.Network.DataServer;


public class UIRewardItem : MonoBehaviour {

    public Image Icon;
    public Text RewardName;
    public Text RewardDescription;
    public Text Description;
    public Text Count;

    public Transform MoneyAndExpPlace;
    public Transform MoneyPlace;
    public Text Money;
    public Transform ExpPlace;
    public Text Exp;

    public void UpdateDisplay(RewardMessageStuff messageStuff, Sprite icon, string rName, string description){
        // Passes on the message's typeId as the item id and its count.
        UpdateDisplay(icon, messageStuff.typeId, messageStuff.count, rName, description);
    }

    public void UpdateDisplay(Sprite icon, int stuffId, int count, string name, string description)
    {
        RewardName.text = name;
        MoneyAndExpPlace.gameObject.SetActive(false);
        RewardDescription.gameObject.SetActive(!string.IsNullOrEmpty(description));
        Description.gameObject.SetActive(true);
        StuffItemBase stuffItemBase = Stuff.Singletone.AllStuff.GetItemById(stuffId);
        BoostStuffItem boostItem = stuffItemBase as BoostStuffItem;
        if (boostItem != null)
        {
            Description.text = boostItem.GetBoostersStringAndDuration();
        } else
        {
            Description.text = stuffItemBase.Description;
        }
        RewardDescription.text = description;
        
        Count.text = count.ToString();
        Icon.sprite = icon;
        // Unlike the money path, this path enables the Image even when the sprite passed in is
        // null.
        Icon.enabled = true;
    }
    public void UpdateDisplay(int money, int exp, Sprite icon, string rName, string description)
    {

        RewardName.text = rName;
        MoneyAndExpPlace.gameObject.SetActive(true);
        Description.gameObject.SetActive(false);
        RewardDescription.gameObject.SetActive(!string.IsNullOrEmpty(description));
        // A zero or negative amount hides its slot, but its text is still set below.
        MoneyPlace.gameObject.SetActive(money > 0);
        ExpPlace.gameObject.SetActive(exp > 0);
        Money.text = money.ToString();
        Exp.text = exp.ToString();
        RewardDescription.text = description;

        // Without an icon the Image is disabled rather than cleared; a later icon enables it again.
        if (icon != null)
        {
           Icon.sprite = icon; 
           Icon.enabled = true;
        } else
        {
            Icon.enabled = false;
        }
    }

}
