/*
 * One object's pending state update for one client as the packer sees it: the processor that
 * supplies the entity, the controller to notify after a cycle, the encoded size and the priority.
 */
using System;
using TelraRio.Network;
using UnityEngine;

public class NSendableObject : IComparable<NSendableObject>
{
    public readonly BaseNStateProcessor Processor;
    public readonly NPriorityController Controller;
    /// <summary>
    /// Compared against the PriorityList quota; constructors without a size take it from
    /// DataEncoder for the processor's entity type.
    /// </summary>
    public readonly int Size;

    public float PriorityWithMultiplier;
    public float PriorityOriginal;
    public float LastPriority;

    public NSendableObject(BaseNStateProcessor processor, NPriorityController controller) {
        Processor = processor;
        Controller = controller;
        Size = DataEncoder.Instance.GetEncodedSize(Processor.GetEntityType());
    }
    public NSendableObject(BaseNStateProcessor processor, NPriorityController controller, float priorityMult, float priorityOrig)
    {
        Processor = processor;
        Controller = controller;
        PriorityWithMultiplier = priorityMult;
        PriorityOriginal = priorityOrig;
        Size = DataEncoder.Instance.GetEncodedSize(Processor.GetEntityType());
    }

    public NSendableObject(BaseNStateProcessor processor, NPriorityController controller, int size)
    {
        Processor = processor;
        Controller = controller;
        Size = size;
    }

    public NSendableObject(BaseNStateProcessor processor, NPriorityController controller, int size, float priorityMult,float priorityOrig)
    {
        Processor = processor;
        Controller = controller;
        Size = size;
        PriorityWithMultiplier = priorityMult;
        PriorityOriginal = priorityOrig;
    }

    /// <summary>
    /// The latest raw priority replaces PriorityOriginal and LastPriority, while only the weighted
    /// value accumulates; e.g. 0.5 with multiplier 0.6 adds 0.3.
    /// </summary>
    public void IncreasePriority(float priority, float multiplier)
    {
        LastPriority = priority;
        PriorityWithMultiplier += priority * multiplier;
        PriorityOriginal = priority;
    }

    /// <summary>
    /// Snapshotting the controller's transform makes its next state offsets count from this point.
    /// </summary>
    public void ResetPriority()
    {
        PriorityOriginal = 0;
        PriorityWithMultiplier = 0;
        // Unity's object check, false for a missing or destroyed controller.
        if (Controller)
        {
            Controller.UpdateLastState();
        }
    }

    public int CompareTo(NSendableObject other)
    {
        // Ascending by accumulated priority, so a sorted PriorityList has its lowest entry first.
        return PriorityWithMultiplier.CompareTo(other.PriorityWithMultiplier);
    }
}
