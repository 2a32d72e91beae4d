/*
 * Client-specific companion to the ProjectileStateProcessor on the same object. It reports that
 * processor's id, passes received states to it, and sends its state with the processor's InitialId
 * copied into TempId. Start caches the base processor, so all three calls need Start to have run;
 * DeInit detaches the client and a timeout does nothing.
 */
using TelraRio.GlobalComponent;
using TelraRio.Network.Shooting;
using TelraRio.Weapon;
using UnityEngine;

namespace TelraRio.Network.NState
{
    public class ProjectileSpecificStateProcessor : NStateProcessor<ProjectileState>, IInitable
    {
        ProjectileStateProcessor baseStateProcessor;

        public override ushort GetId()
        {
            return baseStateProcessor.GetId();
        }

        public override ProjectileState GetEntity()
        {
            ProjectileState state  = baseStateProcessor.GetEntity();
            state.TempId = baseStateProcessor.InitialId;
            return state;
        }

        public override void ApplyEntity(ProjectileState entity)
        {
            baseStateProcessor.ApplyEntity(entity);
        }

        public override bool IsClientSpecific()
        {
            return true;
        }

        public void Init()
        {
        }

        public void DeInit()
        {
            SetClient(null);
        }

        protected override void OnTimeoutAction()
        {
        }

        void Start()
        {
            baseStateProcessor = GetComponent<ProjectileStateProcessor>();
        }
    }
}
