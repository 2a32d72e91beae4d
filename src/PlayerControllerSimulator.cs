using UnityEngine;

/// <summary>
/// Bot that stands in for a player on an auto-controlled client.
/// </summary>
public class PlayerControllerSimulator : MonoBehaviour
{
    public enum BotBehaviourType
    {
        Idle
    }

    public BotBehaviourType BehaviourType;
}
