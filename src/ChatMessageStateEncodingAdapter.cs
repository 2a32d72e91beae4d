/*
 * Packs a ChatMessageState as sender id, one-byte increment and message text, and unpacks it in
 * that order. The text bound comes from ChatManager.MaxCountLetters on both sides, so writer and
 * reader must use the same value of that constant.
 */
using Assets.Network.BitUtils;

using TelraRio.Network;

using Network.BitUtils;

using System;

/// <summary>
/// Адаптер для кодирования/декодирования игрового сообщения.
/// </summary>
public class ChatMessageStateEncodingAdapter : BaseEncodingAdapter<ChatMessageState>
{
    #region BaseEncodingAdapter<ChatMessageState> overrides

    /// <See cref="BaseEncodingAdapter.GetAdapterId"/>
    public override byte GetAdapterId()
    {
        return AdapterId;
    }

    /// <See cref="BaseEncodingAdapter.ReadFrom(BitBuffer)"/>
    public override IEncodable ReadFrom(BitBuffer buffer)
    {
        // Object-initializer assignments run top to bottom, so id, increment and text are read in
        // the same order WriteTo writes them.
        var state = new ChatMessageState()
        {
            PlayerId = IdManager.ReadId(buffer),
            Increment = (byte)buffer.ReadInt(8, 0, byte.MaxValue),
            MessageText = buffer.ReadString(ChatManager.MaxCountLetters),
        }
        ;
        return state;
    }

    /// <See cref="BaseEncodingAdapter.WriteTo"/>
    public override void WriteTo(BitBuffer buffer, IEncodable encodable)
    {
        var state = encodable as ChatMessageState;

        IdManager.WriteId(buffer, state.PlayerId);
        buffer.WriteInt(state.Increment, 8, 0, byte.MaxValue);
        buffer.WriteString(state.MessageText, ChatManager.MaxCountLetters);
    }

    /// <See cref="BaseEncodingAdapter.GetDefaultStateEntity()"/>
    public override IEncodable GetDefaultStateEntity()
    {
        var state = new ChatMessageState
        {
            MessageText = String.Empty,
        }
        ;
        return state;
    }
    #endregion
}
