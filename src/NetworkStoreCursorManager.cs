using System.Collections.Generic;
using System.Linq;
using TelraRio.Character.Stats;
using UnityEngine;

/// <summary>
/// Items won but not yet looked at in the store, by category. StatsProfile.CursoredItems
/// records each as false until it is seen.
/// </summary>
public class NetworkStoreCursorManager : MonoBehaviour
{
    private static NetworkStoreCursorManager singletone;

    public static NetworkStoreCursorManager Singletone
    {
        get
        {
            if (!singletone)
                singletone = FindObjectOfType<NetworkStoreCursorManager>();
            return singletone;
        }
    }

    public readonly Dictionary<StufCategory, Dictionary<int, bool>> ShowedCursors = new Dictionary<StufCategory, Dictionary<int, bool>>();

    public void TryAddItem(int id, StufCategory category)
    {
        if (!ShowedCursors.ContainsKey(category))
            ShowedCursors.Add(category, new Dictionary<int, bool>());
        ShowedCursors[category][id] = true;
        StatsProfile.CursoredItems[id] = false;
    }

    /// <summary>
    /// A category without items is dropped.
    /// </summary>
    public void RemoveItem(int id)
    {
        foreach (var category in ShowedCursors.Keys.ToList())
        {
            if (ShowedCursors[category].Remove(id) && ShowedCursors[category].Count == 0)
                ShowedCursors.Remove(category);
        }
        if (StatsProfile.CursoredItems.ContainsKey(id))
            StatsProfile.CursoredItems[id] = true;
    }
}
