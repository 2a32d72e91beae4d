/*
 * Tests pseudo-dynamic object syncing: Start switches the source object to dynamic with zero
 * velocities before the base setup runs, and Sync proceeds only once the object is dynamic.
 */
namespace TelraRio.Network.NState
{
    using GlobalComponent;

    using UnityEngine;

    public class PdoSyncTest : SyncTest<PdoState, PdoStateProcessor>
    {
        private PseudoDynamicObject pseudoDynamicObject;

        protected override void Start()
        {
            this.pseudoDynamicObject = this.From.GetComponent<PseudoDynamicObject>();
            this.pseudoDynamicObject.ReplaceOnDynamic(Vector3.zero, Vector3.zero);
            base.Start();
        }

        protected override void Sync()
        {
            if (!this.pseudoDynamicObject || !this.pseudoDynamicObject.AlreadyDynamic) { return; }
            base.Sync();
        }
    }
}
