/*
 * Holds the smart NPC input. RemoteControllerNPC moves along InputMove and fills LookPos a step
 * ahead when it builds frames.
 */
using TelraRio.Character.CharacterController;
using UnityEngine;

namespace TelraRio.Enemy
{
    public class SmartHumanoidAnimationController
    {
        public class Input
        {
            public Vector3 InputMove;
            public Vector3 CamMove;
            public Vector3 LookPos;
            public bool SmoothAimRotation;
            public bool AimTurn;
            public AttackState AttackState;
        }
    }
}
