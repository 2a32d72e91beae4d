using UnityEngine;

namespace TelraRio.Enemy
{
    public class HumanoidNPC : BaseNPC
    {
        public NPCList NPCName;
        public HumanoidStatusNPC StatusNpc;
        public Rigidbody NPCRigidbody;

        private void Awake()
        {
            if (!StatusNpc)
                StatusNpc = GetComponent<HumanoidStatusNPC>();
            if (!NPCRigidbody)
                NPCRigidbody = GetComponent<Rigidbody>();
        }
    }
}
