/*
 * Snapshot sync for a vehicle driven through RemoteControllerVehicle. GetEntity builds a numbered
 * VehicleState with the pose, velocities, last input, health and driver. ApplyEntity queues the
 * received input, applies vehicle and driver health and records the state. On non-server peers,
 * LateUpdate then blends the transform toward that state for a short window after it arrives. When
 * snapshots stop, OnTimeoutAction hides the vehicle and returns it to the pool unless a player is
 * driving it.
 */
using UnityEngine;
using TelraRio.Vehicle;
using TelraRio.GlobalComponent;
using TelraRio.Character.CharacterController;
using TelraRio.Enemy;

namespace TelraRio.Network
{
    public class VehicleStateProcessor : NStateProcessor<VehicleState>
    {
        public VehicleSpawnStateProccesor SpawnStateProccesor;

        private DrivableVehicle currentVehicle;
        /// <summary>
        /// Set in Start rather than Awake, so ApplyEntity checks it before use.
        /// </summary>
        private VehicleStatus vehicleStatus;
        private DriverVehicleStatus driverStatus;
        private RemoteControllerVehicle remoteController;

        /// <summary>
        /// The most recently received state. It is cleared in OnDisable, and GetLastVelocity and
        /// GetLastInput fall back to zero and a default input while it is null.
        /// </summary>
        private VehicleState lastState;

        private Transform syncTransform;
        private float lastStateTime = 0;

        public override ushort GetId()
        {
            return VehiclesManager.Instance.GetVehicleId(currentVehicle);
        }

        public Vector3 GetLastVelocity()
        {
            return lastState == null ? Vector3.zero : lastState.Velocity;
        }

        public VehicleInput GetLastInput()
        {
            return lastState == null ? new VehicleInput() : lastState.VehicleInput;
        }

        #region NStateProcessor implementation
        
        public override void ApplyEntity(VehicleState entity)
        {
            if (!gameObject.activeInHierarchy)
            {
                gameObject.SetActive(true);
            }

            base.ApplyEntity(entity);

            remoteController.AddInput(entity.VehicleInput);

            if (vehicleStatus)
            {
                vehicleStatus.Health.Set(entity.VehicleHP);
                vehicleStatus.UpdateSmokeState();
                if (!vehicleStatus.IsDead && entity.IsDead)
                {
                    vehicleStatus.Die();
                }
            }

            if (currentVehicle.IsHaveDriver)
            {
                // The cached driver status is looked up again when it is missing or no longer sits
                // under this vehicle's transform.
                if (driverStatus == null || !driverStatus.transform.IsChildOf(currentVehicle.transform))
                {
                    driverStatus = currentVehicle.GetComponentInChildren<DriverVehicleStatus>();
                }

                // DriverId 0 marks a snapshot with no driver, so the local driver's health is left
                // alone. A driver whose received health is 0 or less is killed once.
                if (driverStatus != null && entity.DriverId != 0)
                {
                    driverStatus.RerouteEntity.Health.Set(entity.DriverHP);

                    if (!driverStatus.RerouteEntity.IsDead && driverStatus.RerouteEntity.Health.Current <= 0)
                    {
                        driverStatus.RerouteEntity.Die();
                    }
                }
            }

            lastState = entity;
            lastStateTime = Time.timeSinceLevelLoad;

            ProceedSyncTransform();
        }
        
        public override VehicleState GetEntity()
        {
            ProceedSyncTransform();

            // Every call takes a new number, so snapshots sent later are ordered after earlier
            // ones.
            Increment++;

            VehicleState state = new VehicleState()
            {
                Id = GetId(),
                Position = syncTransform.position,
                Rotation = syncTransform.rotation,
                Increment = Increment             
             };

            Rigidbody rigidbody = GetRigidbody();

            if (rigidbody != null)
            {
                state.Velocity = rigidbody.velocity;
                state.AngularVelocity = rigidbody.angularVelocity;
            }

            state.VehicleInput = remoteController.LastInput == null ? new VehicleInput() : remoteController.LastInput;
            state.VehicleControllerType = remoteController.CurrentControllerType;
            state.VehicleHP = Mathf.Clamp(vehicleStatus.Health.Current, 0, 1000);
            state.IsDead = vehicleStatus.IsDead;

            if (currentVehicle.IsHaveDriver)
            {
                if (driverStatus == null || !driverStatus.transform.IsChildOf(currentVehicle.transform))
                {
                    driverStatus = currentVehicle.GetComponentInChildren<DriverVehicleStatus>();
                }

                if (driverStatus != null)
                {
                    state.DriverId = driverStatus.GetEntityId();
                    state.DriverHP = driverStatus.RerouteEntity.Health.Current;
                    state.DriverIsPlayer = driverStatus.IsPlayerDriver;
                }
                else if (currentVehicle.CurrentDriver)
                {
                    state.DriverId = currentVehicle.CurrentDriver.GetEntityId();
                    state.DriverIsPlayer = true;
                }
            }
            else
            {
                state.DriverId = 0;
            }

            return state;
        }
        
        public override Rigidbody GetRigidbody()
        {
            // After death, if a destroyed object exists, its rigidbody is used instead; that can
            // be null if the object has none.
            if (vehicleStatus && vehicleStatus.IsDead && vehicleStatus.DestroyedObject)
            {
                return vehicleStatus.DestroyedObject.GetComponent<Rigidbody>();
            }

            return currentVehicle.MainRigidbody;
        }

        protected override void OnTimeoutAction()
        {
            // The object is hidden first. It goes back to the pool only when no Player is driving,
            // so a player's vehicle stays inactive but is kept.
            gameObject.SetActive(false);
            Player playerDriver = null;

            if (currentVehicle.CurrentDriver && currentVehicle.CurrentDriver as Player)
            {
                playerDriver = (Player)currentVehicle.CurrentDriver;
            }


            if (playerDriver == null)
            {
                PoolManager.Instance.ReturnToPool(gameObject);
            }
        }

        private void ProceedSyncTransform()
        {
            syncTransform = transform;
        }

        #endregion

        private void Awake()
        {
            currentVehicle = GetComponent<DrivableVehicle>();
            remoteController = GetComponent<RemoteControllerVehicle>();
        }

        private void Start()
        {
            vehicleStatus = currentVehicle.GetVehicleStatus();
        }

        private void OnEnable()
        {
            // Each enable restarts the timer at 3. Remote is true on every peer except the server.
            ActionTimer = 3;

            if (remoteController)
            {
                remoteController.Remote = !ClientManager.IsServer;
            }

            syncTransform = transform;
        }

        private void OnDisable()
        {
            LastSyncEntity = null;
            lastState = null;
        }

        void LateUpdate()
        {
            // Blending runs only on non-server peers that have a received state, and only for
            // Latency/500 after it arrived: with Latency 100, that window is 0.2 s.
            if (lastState == null || (Time.timeSinceLevelLoad - lastStateTime) > ClientManager.Instance.LocalClient.UnityClient.Latency / 500f
                || ClientManager.IsServer)
                return;

            Vector3 dir = lastState.Rotation * Vector3.forward;

            float forwardSpeed = Vector3.Dot(lastState.Velocity, dir);

            // Over 50 m the pose snaps.
            float distance = Vector3.Distance(syncTransform.position, lastState.Position);

            if (distance > 50f)
            {
                syncTransform.position = lastState.Position;
                syncTransform.rotation = lastState.Rotation;
            }

            // After a snap, this lerp heads toward the position already reached. Between 1 and 50,
            // the catch-up fraction grows with distance: a distance of 2 at a delta of 0.02 gives
            // 0.34.
            if (distance > 1f)
            {
                syncTransform.position = Vector3.Lerp(syncTransform.position, lastState.Position, Time.deltaTime * distance * 8.5f);
            }

            // A reversing vehicle has a negative forward speed, which Lerp clamps to 0, so only
            // the distance step above moves it.
            syncTransform.position = Vector3.Lerp(syncTransform.position, lastState.Position, Time.deltaTime * forwardSpeed * 8.5f);
            // At a delta of 0.02, rotation closes 26% of its gap per frame and velocity 30%.
            syncTransform.rotation = Quaternion.Slerp(syncTransform.rotation, lastState.Rotation, Time.deltaTime * 13f);

            if (GetRigidbody())
            {
                GetRigidbody().velocity = Vector3.Lerp(GetRigidbody().velocity, lastState.Velocity, Time.deltaTime * 15);
            }
        }
    }
}
