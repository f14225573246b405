namespace TinyChat;

/// <summary>
/// Converts a file into text content that can be attached to a user message (for example extracting text from a DOCX).
/// </summary>
public interface IAttachmentContentProvider
{
    /// <summary>
    /// Extensions this provider claims; CanHandle decides from the file name and the media type,
    /// which may be null.
    /// </summary>
    IReadOnlyList<string> FileExtensions { get; }
    /// <param name="mediaType">The sniffed media type, e.g. "application/pdf". May be <see langword="null"/> when unknown.</param>
    bool CanHandle(string fileName, string? mediaType);
    /// <summary>
    /// Returns a result object instead of throwing, so a failed conversion can be reported back to
    /// the user.
    /// </summary>
    ValueTask<AttachmentConversionResult> ConvertAsync(ChatFileAttachment attachment, CancellationToken cancellationToken = default);
}
