/*
 * An item kind for boosters. Own copies the base item and adds the remaining time from the
 * player's record. The Get methods format the boosts for display as a rounded percentage, a name,
 * or both. A boost of 1 or less is left out of every string.
 */
using System;
using System.Collections.Generic;
using Assets.Network.DataServer;
using TelraRio;
using UnityEngine;

/// <summary>
/// Multiplies round rewards while Remain (ms) is above zero; a boost of 1.5 adds 50%.
/// </summary>
[Serializable]
public class BoostStuffItem : StuffItemBase
{
    public Sprite BoostIcon;
    public float ExpBoost = 1;
    public float MoneyBoost = 1;
    public long Remain;

    public override StuffItemBase Own(PlayerStuff stuff)
    {
        // The cast requires base.Own to return a BoostStuffItem; otherwise it throws
        // InvalidCastException.
        var copy = (BoostStuffItem)base.Own(stuff);
        copy.Remain = stuff.remain;
        return copy;
    }

    public string GetBoostersStringProcent()
    {
        return Join(" ", true, false);
    }

    public string GetBoostersStringNames()
    {
        return Join(" ", false, true);
    }

    public string GetBoostersStringAndDuration()
    {
        return Join(", ", true, true) + " for " + TextUtils.GetTimeForMillisecondRound(MainInfo.duration);
    }

    private string Join(string separator, bool procent, bool name)
    {
        var parts = new List<string>();
        // An item with neither boost above 1 yields an empty string, and the duration variant then
        // starts with " for ".
        if (ExpBoost > 1)
            parts.Add(Part(ExpBoost, "experience", procent, name));
        if (MoneyBoost > 1)
            parts.Add(Part(MoneyBoost, "money", procent, name));
        return string.Join(separator, parts);
    }

    private static string Part(float boost, string boostName, bool procent, bool name)
    {
        // Example: 1.5 gives "+50%" and 1.25 gives "+25%", so with both boosts the duration
        // variant reads "+50% experience, +25% money for ...".
        string value = "+" + Mathf.RoundToInt((boost - 1) * 100) + "%";
        return procent && name ? value + " " + boostName : procent ? value : boostName;
    }
}
