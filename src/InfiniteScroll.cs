using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// A looping carousel of items under content; one item is in the centre at a time.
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
        return content.childCount > 0 ? content.GetChild(centerIndex % content.childCount).gameObject : null;
    }

    /// <summary>
    /// Replaces the items; the first new item is centred.
    /// </summary>
    public void UpdateContent(GameObject[] items)
    {
        foreach (var child in content.Cast<Transform>().ToList())
        {
            child.SetParent(null);
            Destroy(child.gameObject);
        }
        foreach (var item in items)
            item.transform.SetParent(content, false);

        PrefabItems = items.Select(item => item.transform as RectTransform).ToArray();
        centerIndex = 0;
        if (OnContentUpdate != null)
            OnContentUpdate();
    }

    public void Nextitem(bool forward)
    {
        int count = content.childCount;
        if (count == 0)
            return;
        centerIndex = (centerIndex + (forward ? 1 : count - 1)) % count;
        if (OnSelectItem != null)
            OnSelectItem();
    }
}
