using System;

namespace TinyChat;

/// <summary>
/// Event data carrying a <see cref="ChatNotice"/>.
/// </summary>
public sealed class ChatNoticeEventArgs(ChatNotice notice) : EventArgs
{
    /// <summary>
    /// Gets the notice raised by the publishing component.
    /// </summary>
    public ChatNotice Notice { get; } = notice;

    /// <summary>
    /// Gets or sets whether the receiver has presented the notice.
    /// </summary>
    public bool Handled { get; set; }
}
