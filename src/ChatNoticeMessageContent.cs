using System.ComponentModel;

namespace TinyChat;

/// <summary>
/// Represents a persisted, non-prompt message content item referencing a <see cref="ChatNotice"/>.
/// </summary>
public sealed class ChatNoticeMessageContent(ChatNotice notice) : IChatMessageContent, INotifyPropertyChanged
{
    /// <summary>
    /// Gets the notice that this message content represents.
    /// </summary>
    public ChatNotice Notice { get; } = notice;

    /// <inheritdoc />
    public object Content
        => Notice.FileName ?? string.Empty;

    /// <inheritdoc />
    public event PropertyChangedEventHandler? PropertyChanged
    {
        // Handlers are dropped and never raised, because Notice is get-only and Content cannot
        // change.
        add { }
        remove { }
    }

    /// <inheritdoc />
    public override string ToString()
        => Content.ToString() ?? string.Empty;
}
