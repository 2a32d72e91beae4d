/*
 * Turns network states into bits and back through registered adapters, looked up by runtime type
 * for writing and by adapter id for reading. Awake collects the adapters from
 * EncodingAdapterHelper, keyed by the type of each adapter's default entity, so encoding works
 * only after Awake has run. Two adapters with the same type or id make Add throw.
 */
using System;
using System.Collections.Generic;
using Assets.Network.BitUtils;
using UnityEngine;

namespace TelraRio.Network
{
    /// <summary>
    /// Writes a state as [adapter id in PacketCodeSize bits][payload] and reads it back; a code of 0 ends a
    /// datagram.
    /// </summary>
    public class DataEncoder : MonoBehaviour
    {
        public static DataEncoder Instance;

        public Dictionary<Type, IEncodingAdapter> Adapters = new Dictionary<Type, IEncodingAdapter>();

        private readonly Dictionary<int, IEncodingAdapter> adaptersById = new Dictionary<int, IEncodingAdapter>();
        /// <summary>
        /// Scratch buffer used only to measure default entities; its offset is reset before each
        /// measurement.
        /// </summary>
        private readonly BitBuffer sizeBuffer = new BitBuffer(1 << 12);

        private void Awake()
        {
            Instance = this;
            foreach (var adapter in EncodingAdapterHelper.Instance.GetAdapters())
            {
                Adapters.Add(adapter.GetDefaultStateEntity().GetType(), adapter);
                adaptersById.Add(adapter.GetAdapterId(), adapter);
            }
        }

        /// <summary>
        /// Payload bits of a state of this type, without the adapter id.
        /// </summary>
        public int GetEncodedSize(Type type)
        {
            var adapter = Adapters[type];
            sizeBuffer.ResetOffset();
            adapter.WriteTo(sizeBuffer, adapter.GetDefaultStateEntity());
            // The offset after writing the default entity is its payload length; the id header is
            // not included.
            return sizeBuffer.GetOffset();
        }

        public void WriteTo(BitBuffer buffer, IEncodable entity)
        {
            var adapter = Adapters[entity.GetType()];
            buffer.WriteInt(adapter.GetAdapterId(), EncodingAdapterHelper.Instance.PacketCodeSize);
            adapter.WriteTo(buffer, entity);
        }

        public IEncodable ReadFrom(BitBuffer buffer)
        {
            // A code of 0 means no further state and yields null; a nonzero code without an
            // adapter makes the lookup throw.
            int code = buffer.ReadInt(EncodingAdapterHelper.Instance.PacketCodeSize);
            return code == 0 ? null : adaptersById[code].ReadFrom(buffer);
        }

        public byte GetEncoderIdByType(Type type)
        {
            return Adapters[type].GetAdapterId();
        }

        public IEncodingAdapter GetEncodingAdapterByType<T>() where T : IEncodable
        {
            return Adapters[typeof(T)];
        }
    }
}
