using UnityEngine;

namespace TelraRio.Enemy
{
    /// <summary>
    /// Moves an NPC by its controller input; remote NPCs are fed the host's inputs.
    /// </summary>
    public class RemoteControllerNPC : MonoBehaviour
    {
        public float Speed = 2f;
        public bool Remote;
        public NPCInput LastInput;

        public void AddInput(NPCInput input)
        {
            LastInput = input;
            if (input == null)
                return;

            var step = Speed * Time.fixedDeltaTime;
            if (input.SimpleInput != null)
            {
                var forward = new Vector3(input.SimpleInput.RotationForward.x, 0, input.SimpleInput.RotationForward.z);
                if (forward != Vector3.zero)
                    transform.rotation = Quaternion.LookRotation(forward);
                if (input.SimpleInput.Move)
                    transform.position += transform.forward * step;
            }
            else if (input.SmartInput != null)
            {
                transform.position += input.SmartInput.InputMove * step;
            }
        }
    }
}
