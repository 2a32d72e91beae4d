using System;
using Assets.Network.DataServer;
using TelraRio;

/// <summary>
/// A store item. The inspector sets its kind-specific data and default info; the data server's
/// catalogue replaces MainInfo. The id is MainInfo.id.
/// </summary>
[Serializable]
public class StuffItemBase
{
    public StuffType MainInfo = new StuffType();
    public string Description;
    public bool IsInApp;
    // How many the owner has (owned copies only).
    public int Count;

    public int Id
    {
        get { return MainInfo.id; }
    }

    public int Price
    {
        get { return MainInfo.cost; }
    }

    public string PriceString
    {
        get { return TextUtils.FormatPrice(Price); }
    }

    /// <summary>
    /// A copy of this item as owned by a player.
    /// </summary>
    public virtual StuffItemBase Own(PlayerStuff stuff)
    {
        var copy = (StuffItemBase)MemberwiseClone();
        copy.Count = stuff.count;
        return copy;
    }
}
