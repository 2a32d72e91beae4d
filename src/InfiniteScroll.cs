/*
 * Keeps a single child of content active and moves that index with wrap-around, so stepping past
 * either end loops. UpdateContent swaps in new children and signals OnContentUpdate; Nextitem
 * steps and signals OnSelectItem.
 */
using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// A looping carousel of items under content; only the centred item is shown.
/// </summary>
public class InfiniteScroll : MonoBehaviour
{
    public RectTransform content;

    public RectTransform[] PrefabItems;

    public Action OnContentUpdate;

    public Action OnSelectItem;

    private int centerIndex;

    public GameObject GetCenterItem()
    {
        // The modulo keeps the index in range even if children were removed by other code since
        // the last step.
        return content.childCount > 0 ? content.GetChild(centerIndex % content.childCount).gameObject : null;
    }

    /// <summary>
    /// Replaces the items; the first new item is centred.
    /// </summary>
    public void UpdateContent(GameObject[] items)
    {
        foreach (var child in content.Cast<Transform>().ToList())
        {
            // Detached first because Destroy takes effect only at the end of the frame; without
            // this, childCount and ShowCenter below would still see the old items.
            child.SetParent(null);
            Destroy(child.gameObject);
        }
        foreach (var item in items)
            item.transform.SetParent(content, false);

        PrefabItems = items.Select(item => item.transform as RectTransform).ToArray();
        centerIndex = 0;
        ShowCenter();
        if (OnContentUpdate != null)
            OnContentUpdate();
    }

    public void Nextitem(bool forward)
    {
        int count = content.childCount;
        if (count == 0)
            return;
        // Going back adds count - 1 instead of subtracting 1, so the sum never goes negative: with
        // 4 items, back from 0 gives (0 + 3) % 4 = 3.
        centerIndex = (centerIndex + (forward ? 1 : count - 1)) % count;
        ShowCenter();
        if (OnSelectItem != null)
            OnSelectItem();
    }

    private void ShowCenter()
    {
        for (int i = 0; i < content.childCount; i++)
            content.GetChild(i).gameObject.SetActive(i == centerIndex);
    }
}
