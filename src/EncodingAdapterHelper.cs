using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Network.BitUtils;
using TelraRio.Network;
using UnityEngine;

/// <summary>
/// The registry of encoding adapters: the adapter components on its GameObject, in their scene order. An
/// adapter's id is its position plus one, so ids are equal on every peer and 0 is left for the end of a
/// datagram; the confirmed states' adapters come first, so their ids fit the 5 bits a ConfirmMessage carries.
/// </summary>
public class EncodingAdapterHelper : MonoBehaviour
{
    public static EncodingAdapterHelper Instance;

    public int PacketCodeSize;

    private List<IEncodingAdapter> adapters;
    private List<Type> encodableTypes;

    private void Awake()
    {
        Instance = this;
        var components = GetComponents<BaseEncodingAdapter>();
        for (int i = 0; i < components.Length; i++)
        {
            components[i].AdapterId = (byte)(i + 1);
        }
        adapters = components.Cast<IEncodingAdapter>().ToList();
        encodableTypes = adapters.Select(a => a.GetDefaultStateEntity().GetType()).ToList();
        PacketCodeSize = BitArrayIO.GetIntBitPrecision(0, adapters.Count);
    }

    public IEnumerable<IEncodingAdapter> GetAdapters()
    {
        return adapters;
    }

    public List<Type> GetEncodableTypes()
    {
        return encodableTypes;
    }
}
