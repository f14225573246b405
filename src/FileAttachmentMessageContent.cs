using System.ComponentModel;

namespace TinyChat;

/// <summary>
/// What the user sends: the typed text and the files attached to it.
/// </summary>
public sealed class FileAttachmentMessageContent(string text, IEnumerable<ChatFileAttachment> attachments) : IChatMessageContent
{
    public string Text { get; } = text;

    /// <summary>
    /// Copied once, so later changes to the caller's collection do not show here.
    /// </summary>
    public IReadOnlyList<ChatFileAttachment> Attachments { get; } = [.. attachments];

    public object Content => Text;

    /// <summary>
    /// Text and attachments are fixed at construction, so handlers are discarded.
    /// </summary>
    public event PropertyChangedEventHandler? PropertyChanged
    {
        add { }
        remove { }
    }

    public override string ToString() => Text;
}
