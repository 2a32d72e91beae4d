/*
 * Binds one MoneyStuffItem to a scroll-list entry: Init stores it and fills the texts, and
 * OnPanelUpdate can be called again to refresh them.
 */
using UnityEngine;
using UnityEngine.UI;

public class MoneyScrollItem : MonoBehaviour
{
    public Text Lable;
    public Text Description;
    public Text Price;

    public MoneyStuffItem CurrentItem { get; private set; }

    public void Init(MoneyStuffItem item)
    {
        CurrentItem = item;
        OnPanelUpdate();
    }

    /// <summary>
    /// Init must have run first, because CurrentItem is read without a null check.
    /// </summary>
    public void OnPanelUpdate()
    {
        if (Lable)
            Lable.text = CurrentItem.MainInfo.name.ToUpper();
        if (Description)
            Description.text = CurrentItem.Description;
        if (Price)
            Price.text = CurrentItem.PriceString;
    }
}
