/*
 * Reconciles a locally predicted object with the server. Each fixed step records the local state
 * in HistoryMap under Time.time. When a server state arrives, CalculateSyncError picks the sample
 * recorded closest to one latency ago and folds the position and rotation difference into
 * syncShift and syncTurn. CompensateSyncError then applies part of that correction each fixed step
 * and moves what it applied out of the pending error and into the stored history. CheckIsHistory
 * gates all of this: syncing runs only while the last interaction is recent, otherwise everything
 * is reset, and CheckIsStartSync delays the start by one latency interval.
 */
namespace TelraRio.Network
{
    using System.Collections.Generic;

    using UnityEngine;

    public class HistorySync
    {
        /// <summary>
        /// True while the last interaction is within two latencies; only CheckIsHistory sets it.
        /// </summary>
        public bool isHistorySync;

        public float LastInteractionTime;
        /// <summary>
        /// Keys are Time.time at recording, so HistorySyncFixedUpdate may run at most once per
        /// Time.time value, since Dictionary.Add throws on a repeated key.
        /// </summary>
        public Dictionary<float, NStateEntity> HistoryMap = new Dictionary<float, NStateEntity>();
        private readonly Transform myTransform;

        private readonly float maxTError;
        private readonly float rLerpRate;
        private readonly float pLerpRate;
        private readonly float pMinError;

        /// <summary>
        /// Correction not yet applied to the transform; CompensateSyncError reduces it as the
        /// correction is applied.
        /// </summary>
        private Vector3 syncShift = Vector3.zero;
        private Quaternion syncTurn = Quaternion.identity;

        private NStateEntity lastStateEntity;
        /// <summary>
        /// Stays false until one latency interval has passed since syncing began; until then
        /// CalculateSyncError ignores server states.
        /// </summary>
        private bool isStartSync;
        private float firstTime;

        public HistorySync(float maxTimeError, float rotationLerpRate, float positionLerpRate, float positionMinError, Transform myObjTransform)
        {
            this.maxTError = maxTimeError;
            this.rLerpRate = rotationLerpRate;
            this.pLerpRate = positionLerpRate;
            this.pMinError = positionMinError;
            this.myTransform = myObjTransform;
        }

        public float FindKey()
        {
            float foundTime = 0;
            // Latency is in milliseconds and is divided by 1000 below.
            float ping = ClientManager.Instance.LocalClient.UnityClient.Latency;
            float minError = 10000;
            foreach (var entry in this.HistoryMap)
            {
                // The error is |key − (now − latency)|, so the winner is the sample recorded about
                // one latency ago. With now 10.0 and 100 ms latency, key 9.9 gives error 0 and
                // wins; samples at or beyond maxTError are skipped.
                var error = Mathf.Abs(entry.Key - Time.time + ping / 1000f);
                if (error >= this.maxTError || !(error < minError)) { continue; }
                foundTime = entry.Key;
                minError = error;
            }

            // Returns 0 when no sample qualifies.
            return foundTime;
        }

        public void CheckIsHistory()
        {
            // With 100 ms latency, history mode lasts 0.2 s after the last interaction.
            this.isHistorySync = this.LastInteractionTime != 0
                                 && Time.time - this.LastInteractionTime < 
                                 ClientManager.Instance.LocalClient.UnityClient.Latency * 2f / 1000f;
            if (this.isHistorySync) return;
            // Leaving history mode discards all samples and pending corrections, so the next
            // session starts fresh.
            this.isStartSync = false;
            this.firstTime = 0;
            this.HistoryMap.Clear();
            this.syncTurn = Quaternion.identity;
            this.syncShift = Vector3.zero;
            this.lastStateEntity = null;
        }

        public void СompensateSyncError(Vector3 velocity)
        {
            var mixedShift = Vector3.zero;
            var mixedTurn = Quaternion.identity;

            // Only speed along the forward axis drives the correction rate, so a stationary object
            // gets almost no correction.
            var relativeVelocity = Mathf.Abs(Vector3.Dot(velocity, this.myTransform.forward));
            // This equals the length of syncShift.
            var errorDistance = Vector3.Distance(this.myTransform.position, this.myTransform.position + this.syncShift);

            // Slerps from identity by a fraction proportional to forward speed and rLerpRate; a
            // fraction of 1 or more applies the whole syncTurn.
            mixedTurn = Quaternion.Slerp(mixedTurn, this.syncTurn, Time.fixedDeltaTime * relativeVelocity * 
                                                                   this.rLerpRate);

            // Large pending shifts are applied in one step; smaller ones use the same speed-scaled
            // fraction as rotation.
            if (errorDistance > this.maxTError)
            {
                mixedShift = this.syncShift;
            }
            else
            {
                mixedShift = Vector3.Lerp(mixedShift, this.syncShift, Time.fixedDeltaTime * relativeVelocity * 
                                                                      this.pLerpRate);
            }

            this.myTransform.position += mixedShift;
            this.myTransform.rotation *= mixedTurn;

            // The applied amounts leave the pending error and are added to the history, so later
            // server comparisons measure against the corrected path.
            this.SubtractSyncError(mixedShift, mixedTurn);
        }

        public void HistorySyncFixedUpdate(ushort id, Vector3 position, Quaternion rotation, Vector3 velocity, Vector3 angularVelocity)
        {
            this.CheckIsStartSync();
            var entity = new NStateEntity()
            {
                Id = id,
                Position = position,
                Rotation = rotation,
                Velocity = velocity,
                AngularVelocity = angularVelocity
            };

            // The sample is stored before correction, so it records what the client predicted this
            // step.
            this.HistoryMap.Add(Time.time, entity);

            this.СompensateSyncError(velocity);
            // After correction, the transform is also nudged toward the last server state, with a
            // tiny position factor (fixedDeltaTime × 0.01) and a fuller rotation factor.
            if (this.lastStateEntity != null)
            {
                this.myTransform.position = Vector3.Lerp(this.myTransform.position, this.lastStateEntity.Position,
                    Time.fixedDeltaTime * 0.01f);
                this.myTransform.rotation = Quaternion.Slerp(myTransform.rotation, this.lastStateEntity.Rotation,
                    Time.fixedDeltaTime);
            }
        }

        public void CalculateSyncError(NStateEntity serverState)
        {
            if (!this.isStartSync)
            {
                return;
            }

            var foundTime = this.FindKey();
            // Nothing happens when no sample falls inside the time tolerance.
            if (!this.HistoryMap.ContainsKey(foundTime)) { return; }
            this.lastStateEntity = serverState;
            var clientState = this.HistoryMap[foundTime];

            var error = Vector3.Distance(serverState.Position, this.myTransform.position);
            if (error > this.pMinError)
            {
                // Adds the remaining gap, so syncShift becomes server position minus client
                // sample: server x = 5, sample x = 3 and pending shift 1 give 1 + (5 − 4) = 2.
                this.syncShift += serverState.Position - (clientState.Position + this.syncShift);
            }

            // The rotation difference between the server rotation and the turned client sample is
            // folded into syncTurn.
            this.syncTurn *= (serverState.Rotation * Quaternion.Inverse(clientState.Rotation * this.syncTurn));

            // Each sample is used for at most one server state.
            this.HistoryMap.Remove(foundTime);
        }

        private void SubtractSyncError(Vector3 compensatePosition, Quaternion compensateRotation)
        {
            this.syncShift -= compensatePosition;
            // The rotation error is reset fully after each step, whereas the shift loses only the
            // part applied.
            this.syncTurn = Quaternion.identity;

            foreach (var entry in this.HistoryMap)
            {
                entry.Value.Position += compensatePosition;
                entry.Value.Rotation *= compensateRotation;
            }
        }

        private void CheckIsStartSync()
        {
            if(!this.isHistorySync)
            {
                return;
            }

            if (this.isStartSync)
            {
                return;
            }

            // A firstTime of 0 marks that the wait has not started yet.
            if (this.firstTime == 0)
            {
                this.firstTime = Time.time;
            }

            if(Time.time - this.firstTime > ClientManager.Instance.LocalClient.UnityClient.Latency / 1000f)
            {
                this.isStartSync = true;
            }
        }
    }
}
