/*
 * Scroll-list entry for a boost item. UpdateDisplay fills the icon, title, description and
 * duration from the item, then lets UpdateTimer and UpdateCursor refresh the rest. UpdateTimer
 * looks the id up in all stuff. It shows the remaining time while the player owns the item with
 * Remain above zero, and the price otherwise. Each frame, BlendFx fades FxImage according to this
 * item's scale.
 */
using TelraRio;
using TelraRio.Network;
using UnityEngine;
using UnityEngine.UI;

public class UIBoostScrollItem : MonoBehaviour
{
    #region public
    [HideInInspector]
    public int Id;

    public Image Icon;
    public Image FxImage;
    public Text TimeLable;
    public Text TitleLable;
    public Text Description;
    public Text TimerLable;
    public AlphaBlendFx BlendFx;
    public Transform PricePlace;
    public Text PriceLabele;
    public NetworkStoreCursor Cursor;
    #endregion

    private void Awake()
    {
        BlendFx = new AlphaBlendFx();
        // Replaces any serialized BlendFx. Icon is read without a check, so it must be assigned.
        BlendFx.Init(FxImage, Icon.color, 0.2f, transform);
    }

    private void Update()
    {
        BlendFx.Blend();
    }

    public void UpdateDisplay(BoostStuffItem stuffItem)
    {
        if (stuffItem == null)
            return;

        if (Icon)
            Icon.sprite = stuffItem.BoostIcon;

        if (FxImage)
            FxImage.sprite = stuffItem.BoostIcon;

        if (TitleLable)
            TitleLable.text = stuffItem.GetBoostersStringProcent();

        if (Description)
            Description.text = stuffItem.GetBoostersStringNames();

        if (TimeLable)
            TimeLable.text = TextUtils.GetTimeForMillisecondRound(stuffItem.MainInfo.duration);

        Id = stuffItem.MainInfo.id;
        UpdateTimer(stuffItem.Id);
        UpdateCursor();
    }

    public void UpdateTimer(int itemId)
    {
        Id = itemId;
        // An unknown id leaves the display unchanged, although Id has already been updated.
        BoostStuffItem item = Stuff.Singletone.AllStuff.GetItemById<BoostStuffItem>(itemId);
        if (item == null) return;
        string price = item.PriceString;
        // A Remain of zero or below, as after a countdown runs out, shows the price again, the
        // same as an item that is not owned.
        if (Stuff.Singletone.LockalStuffOnClient.Exist(itemId))
        {
            long remain = Stuff.Singletone.LockalStuffOnClient.GetItemById<BoostStuffItem>(itemId).Remain;

            if (remain <= 0)
                ShowPrice(price);
            else
                ShowTimer(TextUtils.GetTimeForMillisecond(remain));
            
        }
        else ShowPrice(price);
    }

    private void UpdateCursor()
    {
        if (null == Cursor)
            return;
        
        // The cursor is optional; when present it is pointed at this boost item.
        Cursor.UpdateParametres(Id,StufCategory.Boost,NetworkStoreCursor.CursredObjectType.Item);
    }

    private void ShowTimer(string remain)
    {
        if (PricePlace)
            PricePlace.gameObject.SetActive(false);

        if (TimerLable)
        {
            TimerLable.gameObject.SetActive(true);
            TimerLable.text = remain;
        }

    }

    private void ShowPrice(string price)
    {
        if (TimerLable)
        {
            TimerLable.gameObject.SetActive(false);
            // The hidden timer label still receives the price text.
            TimerLable.text = price;
        }

        if (PricePlace)
            PricePlace.gameObject.SetActive(true);

        if (PriceLabele)
        {
            PriceLabele.text = price;
        }
    }
}
