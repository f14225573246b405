using System.IO;

namespace TinyChat;

/// <summary>
/// Represents a recoverable failure while resolving or reading attachment content.
/// </summary>
public sealed class AttachmentContentException : IOException
{
    /// <summary>
    /// Gets the notice that describes the recoverable failure.
    /// </summary>
    public ChatNotice Notice { get; }

    /// <summary>
    /// Assignable only inside this assembly, and null until code there sets it.
    /// </summary>
    internal ChatFileAttachment? Attachment { get; set; }
}
