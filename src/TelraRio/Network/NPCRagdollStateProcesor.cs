/*
 * Synchronises a ragdolled NPC. GetEntity packs the ragdoll hips' pose and velocity, a ragdoll
 * input and the wake-up state into a RagdollNpcState. ApplyEntity forwards the received input and
 * stores the pose as a target. Update, which is skipped on the server, then eases the hips toward
 * that target and snaps them when the error gets too large. OnTimeoutAction clears the cached hips
 * and Rigidbody before it returns the ragdoll and the NPC to the pool.
 */
using System;
using LiteNetLib.Utils ;
using TelraRio.Enemy;
using TelraRio.GlobalComponent;
using TelraRio.Network.NState;
using UnityEngine ;

namespace TelraRio.Network
{
	public class NPCRagdollStateProcesor : NStateProcessor<RagdollNpcState>
	{
		private const float TurnRate             = 0.5f ;
		private const float ShiftRate            = 5.0f ;
		/// <summary>
		/// Distances are in world units and angles in degrees. Below the Min values Update leaves
		/// the hips alone, and above the Max values it snaps them straight to the synced pose.
		/// </summary>
		private const float YPositionMinError    = 0.5f ;
		private const float PositionMinError     = 0.25f ;
		private const float PositionMaxError     = 5.0f ;
		private const float MinRotationError     = 2.0f ;
		private const float MaxRotationError     = 90f ;
		private       HumanoidNPC            currentNpc ;
		private       RemoteControllerNPC    remoteController ;
		private       HumanoidStatusNPC      StatusNpc ;
		private       Transform              hips ;
		private       Vector3                syncPosition ;
		private       Quaternion             syncRotation ;
		private       Rigidbody               myRigidbody ;
		private       Vector3                syncVelocity ;

		
		public override ushort GetId() {
			return NPCNetworkManager.Instance.GetNpcId( currentNpc ) ;
		}

		public override void ApplyEntity( RagdollNpcState entity ) {
			// A snapshot is dropped when CheckIncrement rejects its increment against the last
			// accepted one; the first snapshot has nothing to compare with and always passes.
			if ( LastSyncEntity != null && !CheckIncrement( entity.Increment, LastSyncEntity.Increment ) ) {
				return ;
			}
			ActionTimer = ActionTime ;
			remoteController.AddInput( entity.Input ) ;
			// The input is forwarded even when there are no ragdoll hips, but in that case the
			// target pose and LastSyncEntity stay unchanged.
			if ( !StatusNpc.GetRagdollHips() ) {
				return ;
			}
			hips         = StatusNpc.GetRagdollHips() ;
			syncPosition = entity.Position ;
			syncRotation = entity.Rotation ;
			syncVelocity = entity.Velocity ;
			// Velocity is corrected only when the synced pose moved more than PositionMinError
			// since the previous snapshot. VelocityChange adds the difference directly, so a
			// velocity of (1,0,0) with a synced (3,0,0) gets (2,0,0) added.
			if ( LastSyncEntity != null && Vector3.Distance( LastSyncEntity.Position, syncPosition ) > PositionMinError && GetRigidbody() != null ) {
				GetRigidbody().AddForce( syncVelocity - GetRigidbody().velocity, ForceMode.VelocityChange ) ;
			}
			NPCNetworkManager.Instance.SetServerNpcControllerType( currentNpc, entity.Input.ControllerType ) ;
			LastSyncEntity = entity ;
		}

		public override RagdollNpcState GetEntity() {
			Increment++ ;
			hips = StatusNpc.GetRagdollHips() ;
			// RagdollIsUp is true only when a wake-up component exists, its state is not Ragdolled
			// and the NPC is alive.
			NPCInput input = new NPCInput( BaseNPC.NPCControllerType.Ragdoll ) { RagdollIsUp = StatusNpc && StatusNpc.CurrentWakeUper && StatusNpc.CurrentWakeUper.CurrentState.Equals( RagdollState.Ragdolled ) == false && StatusNpc.IsDead == false } ;
			return new RagdollNpcState { Increment = Increment, Id = GetId(), Position = !StatusNpc || !StatusNpc.GetRagdollHips() ? transform.position : StatusNpc.GetRagdollHips().position, Rotation = !StatusNpc || !StatusNpc.GetRagdollHips() ? transform.rotation : StatusNpc.GetRagdollHips().rotation, Input = input, Velocity = !GetRigidbody() ? Vector3.zero : GetRigidbody().velocity } ;
		}

		public void Update() {
			if ( ClientManager.IsServer ) {
				return ;
			}
			if ( !hips) {
				return ;
			}
			float positionOffset = Vector3.Distance( hips.position, syncPosition ) ;
			float angleOffset    = Quaternion.Angle( hips.rotation, syncRotation ) ;
			float x, y, z ;
			// The blend factor grows with the error, which is clamped to 1..5: an offset of 2 at
			// deltaTime 0.02 gives 0.02 * 5 * 2 = 0.2 of the gap per frame.
			x = Mathf.Lerp( hips.position.x, syncPosition.x, Time.deltaTime * ShiftRate * Mathf.Clamp( positionOffset, 1.0f, PositionMaxError ) ) ;
			y = hips.position.y ;
			// Height is corrected only when it differs by more than YPositionMinError; otherwise
			// the current y is kept.
			if ( Mathf.Abs( hips.position.y - syncPosition.y ) > YPositionMinError ) {
				y = Mathf.Lerp( hips.position.y, syncPosition.y, Time.deltaTime * ShiftRate * Mathf.Clamp( positionOffset, 1.0f, PositionMaxError ) ) ;
			}
			z = Mathf.Lerp( hips.position.z, syncPosition.z, Time.deltaTime * ShiftRate * Mathf.Clamp( positionOffset, 1.0f, PositionMaxError ) ) ;
			if ( positionOffset > PositionMinError ) {
				hips.position = new Vector3( x, y, z ) ;
			}
			if ( positionOffset > PositionMaxError ) {
				hips.position = syncPosition ;
			}
			if ( angleOffset > MinRotationError ) {
				hips.rotation = Quaternion.Lerp( hips.rotation, syncRotation, Time.deltaTime * TurnRate * angleOffset ) ;
			}
			if ( angleOffset > MaxRotationError ) {
				hips.rotation = syncRotation ;
			}
		}

		/// <summary>
		/// Returns null until ApplyEntity or GetEntity has set the hips; the Rigidbody is then
		/// looked up once and cached until OnTimeoutAction clears it.
		/// </summary>
		public override Rigidbody GetRigidbody()
		{
			if ( hips == null )
			{
				return null;
			}
			if ( myRigidbody == null ) {
				myRigidbody = hips.GetComponent<Rigidbody>() ;
			}
			return myRigidbody ;
		}

		private void Awake() {
			currentNpc       = GetComponent<HumanoidNPC>() ;
			remoteController = GetComponent<RemoteControllerNPC>() ;
			StatusNpc        = GetComponent<HumanoidStatusNPC>() ;
		}
		protected override void OnTimeoutAction() {
			// Nothing is released unless the last input was ragdoll control, and the references
			// are cleared first so the pooled object does not keep the old hips.
			if(remoteController.LastInput == null || remoteController.LastInput.ControllerType != BaseNPC.NPCControllerType.Ragdoll)
				return;
			myRigidbody =  null;
			hips        =  null;
			var ragdoll  = currentNpc.StatusNpc.CurrentRagdoll;
			if ( ragdoll != null ) {
				PoolManager.Instance.ReturnToPool( ragdoll ) ;
			}
			PoolManager.Instance.ReturnToPool( gameObject ) ;
		}
	}
}
