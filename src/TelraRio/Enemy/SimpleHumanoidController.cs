/*
 * Holds the simple NPC input: whether to walk forward and which way to face.
 */
using UnityEngine;

namespace TelraRio.Enemy
{
    public class SimpleHumanoidController
    {
        public class Input
        {
            public bool Move;
            public Vector3 RotationForward;
        }
    }
}
