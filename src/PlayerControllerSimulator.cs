using TelraRio.Character.Input;
using UnityEngine;

/// <summary>
/// Bot that stands in for a player on an auto-controlled client: the InputManager reads its controls instead of the
/// device's.
/// </summary>
public class PlayerControllerSimulator : MonoBehaviour
{
    public enum BotBehaviourType
    {
        Idle,
        // Walks round a circle, sprinting every other lap.
        Walk
    }

    public BotBehaviourType BehaviourType;

    public object GetInput(InputType type)
    {
        bool walking = BehaviourType == BotBehaviourType.Walk;
        switch (type)
        {
            case InputType.Move:
                return walking ? new Vector2(Mathf.Sin(Time.time), Mathf.Cos(Time.time)) : Vector2.zero;
            case InputType.Sprint:
                return walking && Time.time % (4 * Mathf.PI) > 2 * Mathf.PI;
            default:
                return false;
        }
    }
}
