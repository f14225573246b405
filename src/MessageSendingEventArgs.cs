namespace TinyChat;

/// <summary>
/// The text and the attachments the user is sending.
/// </summary>
public class MessageSendingEventArgs(string text, IReadOnlyList<ChatFileAttachment> attachments) : EventArgs
{
    public string Text { get; } = text;

    public IReadOnlyList<ChatFileAttachment> Attachments { get; } = attachments;
}
