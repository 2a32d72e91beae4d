/*
 * Keeps at most MaxSize items in insertion order. Enqueue drops items from the front until there
 * is room, so the newest item is added and the oldest is lost. Enumeration yields the remaining
 * items oldest first.
 */
using System.Collections;
using System.Collections.Generic;

public class LimitedList<T> : IEnumerable<T>
{
    private readonly List<T> Items;

    public LimitedList(int size)
    {
        MaxSize = size;
        Items = new List<T>(size);
    }

    public int MaxSize { get; private set; }

    public void Enqueue(T item)
    {
        while (Items.Count >= MaxSize)
        {
            Items.RemoveAt(0);
        }
        Items.Add(item);
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    public IEnumerator<T> GetEnumerator()
    {
        return Items.GetEnumerator();
    }
}
