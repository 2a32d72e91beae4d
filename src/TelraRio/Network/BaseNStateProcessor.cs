/*
 * Base component for networked state sync: subclasses build an encodable snapshot through
 * BaseGetEntity, accept one through BaseApplyEntity, and report an id, an entity type and whether
 * they are client specific. Static helpers compare one-byte sequence counters that wrap at 256,
 * treating a counter as newer when it is ahead by 1 to 127 steps.
 */
using TelraRio.Character.CharacterController;
using TelraRio.Vehicle;
using System;
using UnityEngine;

namespace TelraRio.Network
{
    public abstract class BaseNStateProcessor : MonoBehaviour
    {
        public ClientId ControledClient;
        public abstract IEncodable BaseGetEntity();
        public abstract void BaseApplyEntity(IEncodable entity);
        protected BaseNStateProcessor() { }

        public static bool CheckIncrement(byte newInc, byte lastInc)
        {
            // For example, new 3 against last 250 differs by 247, which is over 127, so 3 counts
            // as newer after the wrap; equal counters always return false, so duplicates are
            // rejected.
            return (newInc > lastInc && (newInc - lastInc) <= 127) || (newInc < lastInc && (lastInc - newInc) > 127);
        }

        /// <summary>
        /// Wrapped distance between counters; past 127 it counts across the wrap as 256 - a + b,
        /// e.g. 250 and 2 give 8.
        /// </summary>
        public static int DifferenceIncrement(byte aInc, byte bInc)
        {
            if (bInc > aInc)
            {
                var temp = aInc;
                aInc = bInc;
                bInc = temp;
            }

            if ((aInc - bInc) <= 127)
                return aInc - bInc;

            else if ((aInc - bInc) > 127)
                return 256 - aInc + bInc;

            return 0;
        }

        public abstract bool IsClientSpecific();

        public abstract Type GetEntityType();
        public abstract ushort GetId();

        public virtual bool IsActual()
        {
            return gameObject.activeInHierarchy;
        }

        public virtual void SetClient(ClientId client)
        {
            ControledClient = client;
        }
    }
}
