/*
 * Exposes the last instance to wake statically and writes round messages and headshot notices to
 * the Unity log, prefixed by the message type.
 */
using UnityEngine;

namespace TelraRio.GlobalComponent
{
    /// <summary>
    /// Messages shown to the player during a round.
    /// </summary>
    public class InGameLogManager : MonoBehaviour
    {
        public static InGameLogManager Instance;

        private void Awake()
        {
            Instance = this;
        }

        public void RegisterNewMessage(MessageType type, string message)
        {
            Debug.Log(type + ": " + message);
        }

        public void RegisterNewHeadshotMessage()
        {
            Debug.Log("Headshot");
        }
    }
}
