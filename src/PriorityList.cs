/*
 * Per-client budget of sendables for one send cycle. Add keeps objects while their sizes fit the
 * quota and, when full, evicts the lowest-priority entries if the newcomer outranks all of them.
 * ClearAndSetCurrentQuota ends the cycle: it resets what was kept, derives PriorityMultiplier from
 * the share of offered priority that made the list, and empties the list for the next quota.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class PriorityList : IEnumerable, IEnumerable<NSendableObject>
{
    public float PriorityMultiplier = 1;
    int currentQuota;
    /// <summary>
    /// Sum of PriorityOriginal over every Add call this cycle, including repeats and rejected
    /// offers.
    /// </summary>
    float sumOrigPriority;
    readonly List<NSendableObject> priorityList = new List<NSendableObject>();

    public PriorityList(int bitCapacity)
    {
        currentQuota = bitCapacity;
        isSorted = false;
    }
    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    public int CurrentSize { get; private set; }

    public bool isSorted { get; private set; }

    public int AvalibleSize { get { return currentQuota - CurrentSize; } }

    public void SetCurrentQuota(int quota)
    {
        currentQuota = quota;
    }

    public void Add(NSendableObject newObj)
    {
        // Counted before the checks, so the multiplier's denominator includes offers that never
        // enter the list.
        sumOrigPriority += newObj.PriorityOriginal;
        if (priorityList.Contains(newObj))
        {
            return;
        }

        // When sorted, entry 0 is the lowest; a newcomer below it cannot displace anything.
        if (isSorted && priorityList.Count > 0 && priorityList[0].PriorityWithMultiplier > newObj.PriorityWithMultiplier)
        {
            return;
        }

        if (newObj.Size <= AvalibleSize)
        {
            CurrentSize += newObj.Size;
            priorityList.Add(newObj);
            isSorted = false;
        }
        else
        {
            if (!isSorted)
            {
                priorityList.Sort();
                isSorted = true;
            }

            int recoverySize = 0;
            int count = 0;
            // Example: quota 100, size 90, entries of size 30 at 0.2 and 60 at 0.5; a size-35
            // offer at 0.4 frees the first entry (10 + 30 ≥ 35) and size becomes 95, while at 0.1
            // it is rejected at the first entry.
            for (int i = 0; i < priorityList.Count; ++i)
            {
                if (newObj.PriorityWithMultiplier < priorityList[i].PriorityWithMultiplier)
                {
                    return;
                }
                recoverySize += priorityList[i].Size;
                ++count;
                if (AvalibleSize + recoverySize >= newObj.Size)
                {
                    // Evicted entries are the lowest-priority prefix of the sorted list.
                    priorityList.RemoveRange(0, count);
                    CurrentSize -= recoverySize;
                    CurrentSize += newObj.Size;
                    priorityList.Add(newObj);
                    isSorted = false;
                    return;
                }
            }
        }
    }

    public void Remove(NSendableObject sendable)
    {
        if (priorityList.Contains(sendable))
        {
            CurrentSize -= sendable.Size;
            priorityList.Remove(sendable);
        }
    }

    public void Clean(ClientId client)
    {

        var cleanList = priorityList.Where(x => x.Processor.ControledClient == client).ToList();

        isSorted = false;
        foreach (var removingObj in cleanList)
        {
            Remove(removingObj);
        }
    }

    public IEnumerator<NSendableObject> GetEnumerator()
    {
        return priorityList.GetEnumerator();
    }

    public void ClearAndSetCurrentQuota(int quota)
    {
        float sumSendedPriority = 0;
        for (int i = 0; i < priorityList.Count; ++i)
        {
            sumSendedPriority += priorityList[i].PriorityOriginal;
            priorityList[i].ResetPriority();
        }

        if (sumOrigPriority > 0 && sumSendedPriority > 0)
        {
            // Example: parameter 0.5, kept sum 2 and offered sum 4 give 0.25; with either sum at 0
            // the old multiplier stays.
            PriorityMultiplier = UnityEngine.Mathf.Clamp01(NPackagePacker.Instance.PriorityMultiplierParameter * sumSendedPriority / sumOrigPriority);
        }

        sumOrigPriority = 0;
        currentQuota = quota;
        CurrentSize = 0;
        priorityList.Clear();
        isSorted = false;
    }

    public int Count { get { return priorityList.Count; } }

    public void Sort()
    {
        // Does not set isSorted, so Add still sorts again before evicting.
        priorityList.Sort();
    }

    public bool Contains(NSendableObject sendable)
    {
        return priorityList.Contains(sendable);
    }
}
