/*
 * One NPC input frame: the controller type it was made for, plus a simple or a smart input. When
 * both are set, RemoteControllerNPC uses the simple one.
 */
namespace TelraRio.Enemy
{
    public class NPCInput
    {
        public BaseNPC.NPCControllerType ControllerType;
        public SimpleHumanoidController.Input SimpleInput;
        public SmartHumanoidAnimationController.Input SmartInput;
        public bool RagdollIsUp;

        public NPCInput(BaseNPC.NPCControllerType controllerType)
        {
            ControllerType = controllerType;
        }
    }
}
