using UnityEngine;

/// <summary>
/// A "new" mark on a store item, shown while the cursor manager holds that item.
/// </summary>
public class NetworkStoreCursor : MonoBehaviour
{
    public enum CursredObjectType
    {
        Item
    }

    public GameObject Mark;

    private int id;
    private StufCategory category;

    public void UpdateParametres(int itemId, StufCategory itemCategory, CursredObjectType objectType)
    {
        id = itemId;
        category = itemCategory;
        Update();
    }

    private void Update()
    {
        var manager = NetworkStoreCursorManager.Singletone;
        if (Mark)
            Mark.SetActive(manager && manager.ShowedCursors.ContainsKey(category) && manager.ShowedCursors[category].ContainsKey(id));
    }
}
