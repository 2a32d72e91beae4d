/*
 * Moves an NPC directly through its transform from NPCInput frames. On a networked server, an NPC
 * that is not remote makes one frame per physics step: it turns its forward by TurnSpeed degrees
 * per second and moves along it, or sends a ragdoll frame once dead. AddInput applies any frame,
 * made here or received. A ragdoll frame kills a remote copy, a simple frame faces RotationForward
 * and steps forward when Move is set, and a smart frame steps along InputMove.
 */
using TelraRio.Network;
using UnityEngine;

namespace TelraRio.Enemy
{
    /// <summary>
    /// Moves an NPC by its controller input; remote NPCs are fed the host's inputs.
    /// </summary>
    public class RemoteControllerNPC : MonoBehaviour
    {
        public float Speed = 2f;
        public float TurnSpeed = 20f;
        public BaseNPC.NPCControllerType ControllerType = BaseNPC.NPCControllerType.Simple;
        public bool Remote;
        public NPCInput LastInput;

        public void AddInput(NPCInput input)
        {
            // LastInput is updated even by a null frame, which is otherwise ignored.
            LastInput = input;
            if (input == null)
                return;

            if (input.ControllerType == BaseNPC.NPCControllerType.Ragdoll)
            {
                // A remote copy falls as the server's NPC did.
                var status = GetComponent<HumanoidStatusNPC>();
                if (Remote && status && !status.IsDead)
                    status.Die();
                return;
            }

            // One physics step of travel, for example 2 × 0.02 = 0.04 units, whenever AddInput is
            // called.
            var step = Speed * Time.fixedDeltaTime;
            if (input.SimpleInput != null)
            {
                var forward = new Vector3(input.SimpleInput.RotationForward.x, 0, input.SimpleInput.RotationForward.z);
                // The vertical part is dropped, and a zero or purely vertical forward leaves the
                // rotation unchanged, since LookRotation needs a nonzero vector.
                if (forward != Vector3.zero)
                    transform.rotation = Quaternion.LookRotation(forward);
                if (input.SimpleInput.Move)
                    transform.position += transform.forward * step;
            }
            else if (input.SmartInput != null)
            {
                // InputMove is not normalized here, so its length scales the step.
                transform.position += input.SmartInput.InputMove * step;
            }
        }

        /// <summary>
        /// The server's own NPC walks ahead, turning slowly; once dead it lies as a ragdoll.
        /// </summary>
        private void FixedUpdate()
        {
            if (Remote || !ClientManager.IsNetworkActiv || !ClientManager.IsServer)
                return;

            var status = GetComponent<HumanoidStatusNPC>();
            if (status && status.IsDead)
            {
                AddInput(new NPCInput(BaseNPC.NPCControllerType.Ragdoll));
                return;
            }

            // TurnSpeed 20 at 0.02 s per step turns 0.4 degrees a step, a full circle in 18
            // seconds.
            var forward = Quaternion.Euler(0, TurnSpeed * Time.fixedDeltaTime, 0) * transform.forward;
            var input = new NPCInput(ControllerType);
            if (ControllerType == BaseNPC.NPCControllerType.Smart)
            {
                // The smart path rotates here because AddInput only moves a smart frame and does
                // not turn it.
                transform.rotation = Quaternion.LookRotation(forward);
                input.SmartInput = new SmartHumanoidAnimationController.Input { InputMove = forward, LookPos = transform.position + forward };
            }
            else
            {
                input.SimpleInput = new SimpleHumanoidController.Input { Move = true, RotationForward = forward };
            }
            AddInput(input);
        }
    }
}
