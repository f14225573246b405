using System.IO;

namespace TinyChat;

/// <summary>
/// Represents a recoverable failure while resolving or reading attachment content.
/// </summary>
public sealed class AttachmentContentException : IOException
{
    public AttachmentContentException(ChatNotice notice, Exception? inner = null)
        : base(ChatLocalization.Format(notice), inner)
    {
        Notice = notice;
    }

    /// <summary>
    /// Gets the notice that describes the recoverable failure.
    /// </summary>
    public ChatNotice Notice { get; }

    /// <summary>
    /// Assignable only inside this assembly, and null until code there sets it.
    /// </summary>
    internal ChatFileAttachment? Attachment { get; set; }
}
