/*
 * Client-side prediction and server reconciliation for a driven vehicle. GenerateVehicleState
 * numbers each input and stores the local pose under that number in syncStates.
 * ApplyVehicleClientState accepts those inputs and feeds them to the vehicle, and on the server
 * FixedUpdate snapshots the resulting pose under the last accepted number. When that snapshot
 * comes back through ApplyEntity, CalculateSyncError compares it with the stored pose and keeps
 * the difference as sync error, or snaps the vehicle if the difference is too large. Each client
 * FixedUpdate then applies a fraction of that error and shifts the stored poses by the same
 * amount. DefferedInit must run after Awake and before the rest, because it resolves the root
 * transform, the status and the registration.
 */
using TelraRio.Character;
using TelraRio.Character.CharacterController;
using TelraRio.GlobalComponent;
using TelraRio.Vehicle;
using System.Collections.Generic;
using UnityEngine;

namespace TelraRio.Network
{
    public class VehicleClientStateProcessor : NStateProcessor<VehicleClientCallbackState>, IInitable
    {
        /// <summary>
        /// The position error allowed before a hard reset grows with speed as max(2, 2 × speed): at
        /// 5 units/s it is 10, and at 0.5 it stays 2. The same bound also switches off gradual
        /// position blending.
        /// </summary>
        private const float PositionMaxError = 2f;
        /// <summary>
        /// Shifts below min(0.2, speed) are left uncorrected. At standstill the bound is 0, so any
        /// shift is blended, while above 0.2 units/s shifts under 0.2 are ignored.
        /// </summary>
        private const float PositionMinError = 0.2f;
        /// <summary>
        /// Measured in degrees. On the ground, the pitch or yaw error must exceed this before any
        /// rotation correction is made.
        /// </summary>
        private const float RotationMinError = 1f;
        /// <summary>
        /// These rates are multiplied by the capped frame delta. At a delta of 0.02, one step
        /// applies 12% of the pitch/yaw error, 2% of the roll and angular velocity error, 8% of the
        /// position error and 40% of the velocity error.
        /// </summary>
        private const float RotationLerpRate = 6f;
        private const float RotationLerpRateZ = 1f;
        private const float PositionLerpRate = 4f;
        private const float VelocityLerpRate = 20f;
        private const float InstantlyFixMinError = 180f;
        private const float MaxSideLayTime = 3f;

        /// <summary>
        /// Sibling component found in Awake. Its RemoteController supplies the vehicle, transform
        /// and rigidbody, so most methods need it to be set.
        /// </summary>
        private RemoteRecieverVehicle remoteRecieverVehicle;
        /// <summary>
        /// The last input state accepted by ApplyVehicleClientState. It gates later inputs by
        /// increment, and on the server it names the snapshot built each FixedUpdate.
        /// </summary>
        private VehicleClientState lastVehicleState;
        private VehicleClientState currentVehicleState;
        /// <summary>
        /// Cached snapshot returned by GetEntity. It is rebuilt only when the requested increment
        /// differs from its own.
        /// </summary>
        private VehicleClientCallbackState currentVehicleClientCallbackState;

        private bool isStart = false;
        private Transform rootTransform;

        private VehicleClientCallbackState lastServerState;
        /// <summary>
        /// The last id resolved while the controller existed, so GetId still answers after the
        /// controller is gone. DeInit unregisters under this id before zeroing it.
        /// </summary>
        private ushort lastId;
        private VehicleStatus vehicleStatus;
        private DrivableVehicle currentVehicle;
        private float serverSideLayTime = 0;
        private bool serverOnGround = false;

        /// <summary>
        /// Outstanding correction (server minus predicted) not yet applied to the vehicle.
        /// Compensation drains a fraction of it on each client FixedUpdate, and ResetSync zeroes
        /// it.
        /// </summary>
        private Vector3 syncShift = Vector3.zero;
        private Vector3 syncVelocity = Vector3.zero;
        private Vector3 syncAngVelocity = Vector3.zero;
        private Quaternion syncTurn = Quaternion.identity;

        /// <summary>
        /// Predicted snapshots keyed by input increment. Keys hold byte values widened to short, so
        /// there are at most 256 distinct keys, and a reused number overwrites its entry.
        /// </summary>
        private readonly Dictionary<short, VehicleClientCallbackState> syncStates =
            new Dictionary<short, VehicleClientCallbackState>();

        private bool isRemoted = false;

        private VehicleInput currentInput
        {
            get 
            {
                if (remoteRecieverVehicle == null || remoteRecieverVehicle.RemoteController == null || remoteRecieverVehicle.RemoteController.LastInput == null)
                {
                    return new VehicleInput();
                }

                return remoteRecieverVehicle.RemoteController.LastInput;
            }
        }

        private VehicleWeaponController vehicleWeaponController;

        /// <summary>
        /// An id of 0 means the vehicle is unresolved or the processor was deinitialised.
        /// </summary>
        public override bool IsActual()
        {
            return GetId() != 0;
        }

        public void Init()
        {
        }

        /// <summary>
        /// Requires that Awake has run and that a RemoteControllerVehicle exists in a parent, since
        /// the controller is dereferenced immediately. On a non-server peer whose local player is
        /// the driver, this binds the local client and switches to remote mode.
        /// </summary>
        public void DefferedInit()
        {
            ushort id = GetId();
            remoteRecieverVehicle.RemoteController = GetComponentInParent<RemoteControllerVehicle>();
            rootTransform = remoteRecieverVehicle.RemoteController.transform;

            VehiclesManager.Instance.RegisterVehicleClientProccesor(this, id);

            currentVehicle = remoteRecieverVehicle.RemoteController.CurrentVehicle;
            vehicleStatus = currentVehicle.GetVehicleStatus();
            vehicleWeaponController = currentVehicle.InitedWeaponController;

            Player driverPlayer = currentVehicle.CurrentDriver as Player;

            if (!ClientManager.IsServer && driverPlayer != null && driverPlayer == PlayerInteractionsManager.LocalPlayer)
            {
                SetClient(ClientManager.Instance.LocalClient);
                SetRemote();
            }
        }

        public void DeInit()
        {
            // Unregistering reads GetId, so it must stay before lastId is zeroed. The remaining
            // steps return every sync field to its initial value.
            enabled = false;
            isRemoted = false;
            ControledClient = null;
            vehicleStatus = null;
            rootTransform = null;
            VehiclesManager.Instance.UnregisterVehicleClientProccesor(GetId());
            lastId = 0;
            LastSyncEntity = null;
            lastServerState = null;
            lastVehicleState = null;
            isStart = false;
            syncStates.Clear();
            syncShift = Vector3.zero;
            syncTurn = Quaternion.identity;
            syncVelocity = Vector3.zero;
            syncAngVelocity = Vector3.zero;
            Increment = 0;
        }

        #region NStateProcessor implementation

        public override void ApplyEntity(VehicleClientCallbackState entity)
        {
            ActionTimer = ActionTime;

            if (!rootTransform.gameObject.activeInHierarchy)
                rootTransform.gameObject.SetActive(true);

            if (vehicleWeaponController != null)
            {
                vehicleWeaponController.UpdateOverheat(entity.GunOverheat, entity.MaxOverheated);
            }

            vehicleStatus.Health.Set(entity.VehicleHP);
            vehicleStatus.UpdateSmokeState();
            // Die runs only on the transition into death, so repeated dead snapshots do not
            // trigger it again.
            if (!vehicleStatus.IsDead && entity.IsDead)
            {
                vehicleStatus.Die();
            }

            // The error is computed before LastSyncEntity is replaced. Compensation later reads
            // LastSyncEntity's velocity for its position thresholds.
            CalculateSyncError(entity);
            LastSyncEntity = entity;
        }

        public void ApplyVehicleClientState(VehicleClientState state)
        {
            // Drops inputs that CheckIncrement does not rate newer than the last accepted one, so
            // duplicates and late arrivals are ignored. The first input is always taken.
            if (lastVehicleState != null && (!CheckIncrement(state.Increment, lastVehicleState.Increment)))
                return;

            lastVehicleState = state;
            Increment = state.Increment;
            state.VehicleInput.Increment = state.Increment;

            lastServerState = new VehicleClientCallbackState()
            {
                Position = rootTransform.position,
                Rotation = rootTransform.rotation,
                Velocity = GetRigidbody() ? GetRigidbody().velocity : Vector3.zero
            };

            remoteRecieverVehicle.AddInput(state.VehicleInput);
        }

        public void SetRemote()
        {
            // Repeat calls do nothing, and so does a call without a controlling client. The Remote
            // flags become true only on the server, for a client that is not the local player.
            if (isRemoted || ControledClient == null)
                return;

            enabled = true;

            bool baseIncrementControl = ClientManager.IsServer && !ControledClient.isLocalPlayer;
            remoteRecieverVehicle.Remote = baseIncrementControl;
            remoteRecieverVehicle.RemoteController.Remote = baseIncrementControl;

            // The plain VehicleStateProcessor is switched off so it does not also sync this
            // vehicle. A before-return pool event switches it back on when this object is returned
            // to the pool.
            VehicleStateProcessor vehicleStateProcessor = remoteRecieverVehicle.RemoteController.GetComponent<VehicleStateProcessor>();
            if (vehicleStateProcessor != null)
            {
                vehicleStateProcessor.enabled = false;
                PoolManager.Instance.AddBeforeReturnEvent(gameObject, (poolingObject) => vehicleStateProcessor.enabled = true);
            }

            isRemoted = true;
        }

        public override VehicleClientCallbackState GetEntity()
        {
            // Returns null until DefferedInit has set rootTransform. The first call after that
            // builds a snapshot numbered 0.
            if (rootTransform == null)
                return null;

            if (currentVehicleClientCallbackState == null)
            {
                GenerateCurrentVehicleClientCallbackState(0);
            }

            return currentVehicleClientCallbackState;
        }

        public void GenerateCurrentVehicleClientCallbackState(byte increment)
        {
            // Keeping the cached snapshot for a repeated increment means the server sends the pose
            // from the first FixedUpdate after an input arrives, not from later ones.
            if (currentVehicleClientCallbackState != null && currentVehicleClientCallbackState.Increment == increment)
                return;

            currentVehicleClientCallbackState = GenerateVehicleClientCallbackState(increment);
        }

        public VehicleClientCallbackState GenerateVehicleClientCallbackState(byte increment)
        {
            // Returns null before DefferedInit. Increment and LastStateIncrement both take the
            // given number, and the client matches LastStateIncrement against its syncStates keys.
            if (!rootTransform)
                return null;

            // Built here rather than by base.GetEntity, which would bump Increment, the server's copy of the driver's input number.
            VehicleClientCallbackState result = new VehicleClientCallbackState { Id = GetId() };
            result.Position = rootTransform.position;
            result.Rotation = rootTransform.rotation;
            result.Velocity = GetRigidbody() ? GetRigidbody().velocity : Vector3.zero;
            result.AngularVelocity = GetRigidbody() ? GetRigidbody().angularVelocity : Vector3.zero;
            result.Increment = increment;
            result.LastStateIncrement = increment;
            // Health is clamped before sending: 1200 goes out as 1000, and -5 as 0.
            result.VehicleHP = Mathf.Clamp(vehicleStatus.Health.Current, 0, 1000);
            result.IsDead = vehicleStatus.IsDead;
            result.OnGround = currentVehicle.OnGround;

            if (vehicleWeaponController != null)
            {
                result.MaxOverheated = vehicleWeaponController.MaxOverheated;
                result.GunOverheat = vehicleWeaponController.Overheat;
            }
            return result;
        }

        /// <summary>
        /// Records the local pose under the input's number, so the server's snapshot for that
        /// number can later be compared with it. An older entry under a wrapped-around number is
        /// replaced.
        /// </summary>
        public void GenerateVehicleState(VehicleInput vehicleInput)
        {
            VehicleClientState state = new VehicleClientState();
            state.Increment = vehicleInput.Increment;
            state.Id = GetId();
            state.VehicleInput = vehicleInput;

            if (!syncStates.ContainsKey(vehicleInput.Increment))
            {
                syncStates.Add(vehicleInput.Increment, GenerateVehicleClientCallbackState(vehicleInput.Increment));
            }
            else
            {
                syncStates[vehicleInput.Increment] = GenerateVehicleClientCallbackState(vehicleInput.Increment);
            }

            currentVehicleState = state;
        }

        public VehicleClientState GetVehicleState()
        {
            if (currentVehicleState == null)
            {
                // Before any input exists, a default input is numbered and recorded in the same
                // way as a real one.
                GenerateVehicleState(new VehicleInput());
            }

            return currentVehicleState;
        }

        public override ushort GetId()
        {
            // Without a controller, the cached id is returned. It is 0 before the first resolution
            // and after DeInit.
            if (!remoteRecieverVehicle.RemoteController)
                return lastId;

            lastId = VehiclesManager.Instance.GetVehicleId(remoteRecieverVehicle.RemoteController.CurrentVehicle);

            return lastId;
        }

        public override Rigidbody GetRigidbody()
        {
            if (!remoteRecieverVehicle.RemoteController)
                return null;

            return remoteRecieverVehicle.RemoteController.CurrentVehicle.MainRigidbody;
        }

        protected override void OnTimeoutAction()
        {
        }

        #endregion

        #region Unity functions

        protected override void FixedUpdate()
        {
            base.FixedUpdate();

            if (ControledClient == null)
            {
                return;
            }

            // Clients blend the stored error into the vehicle. The server builds snapshots only
            // once it has accepted an input.
            if (!ClientManager.IsServer)
            {
                ClientFixedUpdate();
            }
            else if (lastVehicleState != null)
            {
                // The result of the driver's last input, echoed to the driver under its number.
                GenerateCurrentVehicleClientCallbackState(lastVehicleState.Increment);
            }
        }

        void Awake()
        {
            // Must run before DefferedInit, GetId or GetRigidbody, all of which read this
            // component.
            remoteRecieverVehicle = GetComponent<RemoteRecieverVehicle>();
        }

        void ClientFixedUpdate()
        {
            СompensateSyncError();
        }

        #endregion

        #region Sync logic

        private void CalculateSyncError(VehicleClientCallbackState serverState)
        {
            // A snapshot whose number has no stored prediction, because it was already reconciled,
            // pruned or never recorded, changes no error and leaves syncStates untouched.
            // ApplyEntity still stores it as LastSyncEntity.
            if (!syncStates.ContainsKey(serverState.LastStateIncrement))
                return;

            VehicleClientCallbackState stateByServerAppliedInput = syncStates[serverState.LastStateIncrement];

            // The bound grows with server speed: at 3 units/s, the server position may differ from
            // the corrected prediction by up to 6 before a reset.
            if (Vector3.Distance(serverState.Position, stateByServerAppliedInput.Position + syncShift) >
                Mathf.Max(PositionMaxError, PositionMaxError * serverState.Velocity.magnitude))
            {
                ResetSync(serverState);
                return;
            }

            syncTurn = NormalizeQuaternion(syncTurn);
            // Each line sets the error to server minus stored prediction, because the stored value
            // was already shifted by everything compensated so far. For example, server velocity
            // 10, prediction 8 and old error 1 give 1 + (10 − 9) = 2.
            syncVelocity += serverState.Velocity - (stateByServerAppliedInput.Velocity + syncVelocity);
            syncAngVelocity += serverState.AngularVelocity - (stateByServerAppliedInput.AngularVelocity + syncAngVelocity);

            syncShift += serverState.Position - (stateByServerAppliedInput.Position + syncShift);

            // This leaves syncTurn equal to Inverse(predicted rotation) × server rotation. The
            // normalisation above keeps the running product from drifting away from unit length.
            syncTurn *= Quaternion.Inverse(stateByServerAppliedInput.Rotation * syncTurn) * serverState.Rotation;

            serverOnGround = serverState.OnGround;

            // The matched entry and every entry that CheckIncrement does not rate newer are
            // dropped, since no later snapshot can match them.
            syncStates.Remove(serverState.LastStateIncrement);

            ClearSyncStateMap(serverState);
        }

        private void ResetSync(VehicleClientCallbackState serverState)
        {
            syncStates.Clear();
            syncShift = Vector3.zero;
            syncTurn = Quaternion.identity;
            syncVelocity = Vector3.zero;
            syncAngVelocity = Vector3.zero;

            // The transform snaps at once. Velocities are set through TimerManager with zero
            // delay, and the receiver is given the server's increment through SetIncremen.
            rootTransform.position = serverState.Position;
            rootTransform.rotation = serverState.Rotation;

            TimerManager.Singletone.StartTimer(() =>
            {
                Rigidbody rigidbody = GetRigidbody();
                if (rigidbody)
                {
                    rigidbody.velocity = serverState.Velocity;
                    rigidbody.angularVelocity = serverState.AngularVelocity;
                }
            }, 0);

            remoteRecieverVehicle.SetIncremen(serverState.Increment);
        }

        private void SideLaySyncError()
        {
            if (Quaternion.Angle(syncTurn, Quaternion.identity) < RotationMinError)
                return;

            serverSideLayTime = !serverOnGround ? (serverSideLayTime + Time.deltaTime) : 0;

            if (serverSideLayTime > MaxSideLayTime && !currentVehicle.OnGround)
            {
                rootTransform.rotation = LastSyncEntity.Rotation;
                rootTransform.position = LastSyncEntity.Position;

                if (GetRigidbody())
                {
                    GetRigidbody().angularVelocity = Vector3.zero;
                    GetRigidbody().velocity = Vector3.zero;
                }
            }
        }

        private void СompensateSyncError()
        {
            if (LastSyncEntity == null)
                return;

            // The delta is capped at 1/(Latency × 0.5). With Latency 100 the cap is 0.02, so a
            // 0.033 frame uses 0.02. With Latency 0 the division gives infinity, and deltaTime is
            // used.
            float delta = Mathf.Min(Time.deltaTime, 1f / (ClientManager.Instance.LocalClient.UnityClient.Latency * 0.5f));
            Vector3 compensatePosition = Vector3.zero;
            Vector3 compensateVelocity = Vector3.zero;
            Vector3 compensateAngVelocity = Vector3.zero;
            Quaternion compensateRotation = Quaternion.identity;

            Vector3 syncEulerAngles = syncTurn.eulerAngles;
            float anglesError = Quaternion.Angle(syncTurn, Quaternion.identity);

            if (anglesError > InstantlyFixMinError)
            {

            }
            else if (currentVehicle.OnGround)
            {
                // On the ground, pitch/yaw and roll are corrected separately, with roll at the
                // slower Z rate. Nothing is corrected while both pitch and yaw are within 1°, even
                // if roll is off. min(a, 360 − a) measures the distance from zero, so 359° counts
                // as 1°.
                if (Mathf.Min(syncEulerAngles.x, 360 - syncEulerAngles.x) > RotationMinError ||
                    Mathf.Min(syncEulerAngles.y, 360 - syncEulerAngles.y) > RotationMinError)
                {
                    compensateRotation = Quaternion.Slerp(Quaternion.identity, Quaternion.Euler(new Vector3(syncEulerAngles.x, syncEulerAngles.y, 0)), delta * RotationLerpRate);
                    compensateRotation *= Quaternion.Slerp(Quaternion.identity, Quaternion.Euler(new Vector3(0, 0, syncEulerAngles.z)), delta * RotationLerpRateZ);
                }
            }
            else
            {
                // In the air, the blend fraction grows with the error: 30° at a delta of 0.02
                // gives 0.6 of the error in this step, and Slerp clamps fractions above 1.
                compensateRotation = Quaternion.Slerp(Quaternion.identity, syncTurn, delta * anglesError);
            }

            //CALCULATE_______________________

            compensateVelocity = Vector3.Lerp(Vector3.zero, syncVelocity, delta * VelocityLerpRate);
            compensateAngVelocity = Vector3.Lerp(Vector3.zero, syncAngVelocity, delta * RotationLerpRateZ);

            // This equals the length of syncShift. The speed comes from the last server snapshot.
            float shiftMagnitude = Vector3.Distance(transform.position, transform.position + syncShift);
            float velocityMagnitude = LastSyncEntity == null ? 0 : LastSyncEntity.Velocity.magnitude;

            // Shifts above max(2, 2 × speed) get no position nudge here. Those between min(0.2,
            // speed) and that bound are blended in, and smaller ones are left alone.
            if (shiftMagnitude > Mathf.Max(PositionMaxError, PositionMaxError * velocityMagnitude))
            {
            }
            else if (shiftMagnitude > Mathf.Min(PositionMinError, velocityMagnitude))
            {
                compensatePosition = Vector3.Lerp(Vector3.zero, syncShift, delta * PositionLerpRate);
            }

            // Rotation is post-multiplied, so the correction is applied in the vehicle's local
            // frame. VelocityChange adds velocity directly, ignoring mass.
            rootTransform.rotation *= compensateRotation;
            rootTransform.position += compensatePosition;

            if (GetRigidbody())
            {
                GetRigidbody().AddForce(compensateVelocity, ForceMode.VelocityChange);
                GetRigidbody().AddTorque(compensateAngVelocity, ForceMode.VelocityChange);
            }

            SubtractSyncError(compensatePosition, compensateRotation, compensateVelocity, compensateAngVelocity);
        }

        private void SubtractSyncError(Vector3 compensatePosition, Quaternion compensateRotation, Vector3 compensateVelocity, Vector3 compensateAngVelocity)
        {
            syncShift -= compensatePosition;
            syncTurn = Quaternion.Inverse(compensateRotation) * syncTurn;
            syncVelocity -= compensateVelocity;
            syncAngVelocity -= compensateAngVelocity;

            // Stored predictions move by the same amounts, so when the server's snapshot for them
            // arrives, the correction already applied does not reappear as error.
            foreach (KeyValuePair<short,VehicleClientCallbackState> kv in syncStates)
            {
                kv.Value.Position += compensatePosition;
                kv.Value.Velocity += compensateVelocity;
                kv.Value.Rotation *= compensateRotation;
                kv.Value.AngularVelocity += compensateAngVelocity;
            }
        }

        private void ClearSyncStateMap(VehicleClientCallbackState lastServerState)
        {
            LastSyncEntity = lastServerState;
            List<short> keysForRemove = new List<short>();

            foreach (KeyValuePair<short, VehicleClientCallbackState> kv in syncStates)
            {
                // Keys only ever hold byte values, so the cast back is lossless. An entry stays
                // only if CheckIncrement rates it newer than the acknowledged number.
                if (!CheckIncrement((byte)kv.Key, LastSyncEntity.LastStateIncrement))
                {
                    keysForRemove.Add(kv.Key);
                }
            }

            foreach (short key in keysForRemove)
            {
                syncStates.Remove(key);
            }
        }

        private Quaternion NormalizeQuaternion(Quaternion q)
        {
            const float THRESHOLD = 0.1f;

            Quaternion result;
            float sqrMagnitude = q.x * q.x;
            sqrMagnitude += q.y * q.y;
            sqrMagnitude += q.z * q.z;
            sqrMagnitude += q.w * q.w;

            // Near-zero quaternions are returned unchanged to avoid dividing by a tiny magnitude.
            // Any other quaternion is scaled to unit length, so (0,0,0,2) becomes (0,0,0,1).
            if (sqrMagnitude < THRESHOLD)
            {
                return q;
            }

            float inverseMagnitude = 1.0f / Mathf.Sqrt(sqrMagnitude);

            result.x = q.x * inverseMagnitude;
            result.y = q.y * inverseMagnitude;
            result.z = q.z * inverseMagnitude;
            result.w = q.w * inverseMagnitude;

            return result;
        }

        #endregion
    }
}
