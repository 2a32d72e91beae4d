/*
 * Synchronizes a player's ragdoll pose over the network. GetEntity samples the hips, or the
 * ragdoll root during a wake-up, into a numbered AvatarRagdollState. On the receiving side,
 * ApplyEntity pulls the player out of any vehicle, activates the ragdoll, stores the target pose
 * and status, and pushes the status into the remote controller's input queue. Update then eases
 * the local hips toward the stored target each frame on clients only, and snaps when the gap is
 * large. OnTimeoutAction deactivates a non-local avatar's ragdoll once states stop arriving; the
 * hips transform and its cached Rigidbody are shared by all these paths.
 */
using TelraRio.Character.CharacterController;
using TelraRio.Enemy;
using TelraRio.Network.NState;
using UnityEngine;
using TelraRio.Character;
using TelraRio.Network;

public class AvatarRagdollStateProcessor : NStateProcessor<AvatarRagdollState>
{
    /// <summary>
    /// TurnRate scales the rotation lerp factor together with the angle error; ShiftRate scales the
    /// position lerp and also caps the distance multiplier.
    /// </summary>
    private const float TurnRate = 0.5f;
    private const float ShiftRate = 5f;
    /// <summary>
    /// Thresholds in world units and degrees: below the Min values Update leaves the hips alone,
    /// and above the Max values it snaps straight to the synced pose.
    /// </summary>
    private const float YPositionMinError = 0.5f;
    private const float PositionMinError = 0.25f;
    private const float PositionMaxError = 5f;
    private const float MinRotationError = 10f;
    private const float MaxRotationError = 90f;

    private Player player;
    private CharacterStateProcessor characterStateProcessor;
    private RemoteControllerCharacter remoteController;
    private Transform hips;
    private Vector3 syncPosition;
    private Vector3 syncVelocity;
    private Quaternion syncRotation;
    /// <summary>
    /// Status last received from the network; InstantlyWakeUp replaces WakeUp when the state asks
    /// for an instant wake-up.
    /// </summary>
    private PLayerRagdollStatus serverRagdollStatus;

    /// <summary>
    /// Cached Rigidbody of the hips; OnTimeoutAction clears it so the next GetRigidbody call looks
    /// it up again.
    /// </summary>
    private Rigidbody myRigidbody;
    
    private void Awake()
    {
        this.remoteController = GetComponent<RemoteControllerCharacter>();
        this.characterStateProcessor = GetComponent<CharacterStateProcessor>();
        // Awake needs RemoteControllerCharacter on the same object with its Player already set,
        // otherwise this line throws.
        this.player = this.remoteController.Player;
    }

    public override ushort GetId()
    {
        // The network id is the player's entry in AvatarManager's NPlayers, so the player must be
        // registered there before any state is built or applied.
        return AvatarManager.Instance.NPlayers[this.player].Id;
    }

    public override void ApplyEntity(AvatarRagdollState entity)
    {
        // Stale or repeated states are dropped by comparing increments with the last applied one;
        // the very first state is always accepted.
        if (this.LastSyncEntity != null && !CheckIncrement(entity.Increment, this.LastSyncEntity.Increment))
        {
            return;
        }

        // Resetting the timer holds off OnTimeoutAction while states keep arriving.
        this.ActionTimer = ActionTime;

        if (!this.remoteController.Player.InteractVehicleStatus.Equals(PlayerInteractVehicleStatus.OutVehicle))
        {
            // A ragdolled player cannot stay in a vehicle, so it is forced out and any queued
            // inputs are discarded.
            PlayerInteractionsManager.Instance.GetOutFromVehicle(this.remoteController.Player, abstractVelocity: false, force: true);
            this.remoteController.GetOutVehicle = false;
            this.remoteController.InputsQueue.Clear();
        }
        
        var currentRagdoll = this.remoteController.Player.GetCurrentRagdoll();
        if (currentRagdoll != null) {
            currentRagdoll.SetActive(true);
        }

        var ragdollStatus = entity.WakeUp ? PLayerRagdollStatus.WakeUp : PLayerRagdollStatus.Ragdolled;

        this.serverRagdollStatus = ragdollStatus;
        if (entity.WakeUp && entity.Instantly)
        {
            this.serverRagdollStatus = PLayerRagdollStatus.InstantlyWakeUp;
        }

        this.remoteController.RagdolledStatus = this.serverRagdollStatus;
        this.remoteController.ReplaceOnRagdoll = false;

        this.syncPosition = entity.Position;
        this.syncRotation = entity.Rotation;
        this.syncVelocity = entity.Velocity;

        // The velocity kick happens only while still ragdolled and only when the new sample moved
        // more than PositionMinError from the previous one. VelocityChange adds syncVelocity minus
        // the current velocity, so the body ends at exactly the synced velocity: current (1,0,0)
        // and synced (4,0,0) gives a change of (3,0,0).
        if (!entity.WakeUp && this.LastSyncEntity != null && Vector3.Distance(this.LastSyncEntity.Position, this.syncPosition) > PositionMinError)
        {
            if(this.GetRigidbody() != null)
            {
                this.GetRigidbody().AddForce(this.syncVelocity - this.GetRigidbody().velocity, ForceMode.VelocityChange);                
            }           
        }

        // Ordinary character state samples queued before the ragdoll took over are thrown away.
        this.characterStateProcessor.ClearSyncList();

        if (this.remoteController.Remote)
        {
            this.remoteController.AddInput(new CharacterInput()
            {
                RagdollStatus = this.serverRagdollStatus
            });
        }

        // Stored last so the increment check and the position comparison above still see the
        // previous state.
        this.LastSyncEntity = entity;
    }

    public override AvatarRagdollState GetEntity()
    {
        // During a wake-up that has left the Ragdolled state, the root of the active ragdoll is
        // sampled unless the player is dead; otherwise the hips bone is sampled.
        if (this.player.CurWakeUper == null || !this.player.CurWakeUper.CurrentState.Equals(RagdollState.Ragdolled))
        {
            if (this.player.GetCurrentRagdoll() && !this.player.IsDead)
            {
                this.hips = this.player.GetCurrentRagdoll().transform;
            }
            else
            {
                this.hips = this.player.GetRagdollHips();
            }
        }
        else
        {
            this.hips = this.player.GetRagdollHips();
        }

        // Each built state gets the next increment so receivers can reject older ones.
        this.Increment++;
        var entity = new AvatarRagdollState()
        {
            Id = this.GetId(),
            Increment = this.Increment,
            Position =  this.hips ? this.hips.position : this.transform.position,
            Rotation = this.hips ? this.hips.rotation : this.transform.rotation,
            WakeUp = this.player.CurWakeUper && !this.player.CurWakeUper.CurrentState.Equals(RagdollState.Ragdolled),
            Velocity = !GetRigidbody() ? Vector3.zero : GetRigidbody().velocity
        };

        return entity;
    }

    /// <summary>
    /// Returns null while no hips are known; once found, the cached body is reused until
    /// OnTimeoutAction clears it.
    /// </summary>
    public override Rigidbody GetRigidbody()
    {
        if (!this.hips) {
            return null;
        }

        if (this.myRigidbody == null) {
            this.myRigidbody = this.hips.GetComponent<Rigidbody>();
        }

        return this.myRigidbody;
    }
    
    public void Update()
    {
        // Correction runs only on clients.
        if (ClientManager.IsServer)
        {
            return;
        }

        if (!this.player.GetCurrentRagdoll())
        {
            return;
        }

        if (this.LastSyncEntity != null)
        {
            // The target transform follows the last state, matching what GetEntity sampled: the
            // ragdoll root during a wake-up, the hips bone while ragdolled.
            this.hips = this.LastSyncEntity.WakeUp
                ? this.player.GetCurrentRagdoll().transform
                : this.player.GetRagdollHips();
        }

        if (!this.hips)
        {
            return;
        }

        if (this.LastSyncEntity == null)
        {
            return;
        }

        float deltaPosition = Vector3.Distance(this.hips.position, this.syncPosition);
        float deltaRotation = Quaternion.Angle(this.hips.rotation, this.syncRotation);
        // The lerp factor is deltaTime × 5 × the distance clamped to [1, 5]. At 60 fps with a
        // 2-unit gap it is 0.0167 × 5 × 2 ≈ 0.17, so the hips cover about 17% of the gap this
        // frame.
        float syncPositionX = Mathf.Lerp(this.hips.position.x, this.syncPosition.x, Time.deltaTime * ShiftRate * Mathf.Clamp(deltaPosition, 1f, ShiftRate));
        // Height is corrected only when it differs by more than 0.5; smaller vertical differences
        // are left to physics.
        float syncPositionY = this.hips.position.y;
        if (Mathf.Abs(this.hips.position.y-this.syncPosition.y) > YPositionMinError)
        {
            syncPositionY = Mathf.Lerp(this.hips.position.y, this.syncPosition.y, Time.deltaTime * ShiftRate * Mathf.Clamp(deltaPosition, 1f, ShiftRate));
        }

        float syncPositionZ = Mathf.Lerp(this.hips.position.z, this.syncPosition.z, Time.deltaTime * ShiftRate * Mathf.Clamp(deltaPosition, 1f, ShiftRate));

        if (deltaPosition > PositionMinError)
        {
            this.hips.position = new Vector3(syncPositionX, syncPositionY, syncPositionZ);
        }

        // Beyond 5 units, the lerped position is overwritten by a direct snap.
        if (deltaPosition > PositionMaxError)
        {
            this.hips.position = this.syncPosition;
        }

        if (deltaRotation > MinRotationError)
        {
            // The lerp factor grows with the angle: at 60 fps and 30° it is 0.0167 × 0.5 × 30 ≈
            // 0.25. Past 90° the rotation snaps instead.
            this.hips.rotation = Quaternion.Lerp(this.hips.rotation, this.syncRotation, Time.deltaTime * TurnRate * deltaRotation);
        }

        if (deltaRotation > MaxRotationError) {
            this.hips.rotation = this.syncRotation;
        }
    }

    protected override void OnTimeoutAction()
    {
        this.myRigidbody = null;

        // Local players keep their ragdoll; only remote avatars are hidden when their stream
        // stops.
        if (this.ControledClient == null || this.ControledClient.isLocalPlayer) { return; }

        var currentRagdoll = this.remoteController.Player.GetCurrentRagdoll();
        if (currentRagdoll == null) {
            return;
        }

        currentRagdoll.SetActive(false);
    }
}
