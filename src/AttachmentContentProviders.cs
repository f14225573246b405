/*
 * Three IAttachmentContentProvider implementations turn a ChatFileAttachment into AIContent. The
 * text provider decodes the bytes and wraps them in begin and end markers. The image provider
 * passes the data through unchanged. The binary provider matches every file, passes the data
 * through and adds a BinaryAttachment notice. Each one checks cancellation once and then returns a
 * ValueTask that has already completed.
 */
using System.Text;
using Microsoft.Extensions.AI;

namespace TinyChat;

public sealed class TextAttachmentContentProvider : IAttachmentContentProvider
{
    public IReadOnlyList<string> FileExtensions { get; } =
    [
        ".txt", ".md", ".csv", ".tsv", ".json", ".xml", ".html", ".htm",
        ".yaml", ".yml", ".sql", ".cs", ".vb", ".js", ".ts", ".py", ".log"
    ];

    /// <summary>
    /// A file counts as text by its media type or by its extension, compared without regard to
    /// case. For example, "NOTES.MD" sent as application/octet-stream still matches, because
    /// Path.GetExtension keeps the leading dot.
    /// </summary>
    public bool CanHandle(string fileName, string mediaType) =>
        ChatFileAttachment.IsTextMediaType(mediaType)
        || FileExtensions.Contains(Path.GetExtension(fileName), StringComparer.OrdinalIgnoreCase);

    public ValueTask<AttachmentConversionResult> ConvertAsync(
        ChatFileAttachment attachment,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        using var stream = new MemoryStream(attachment.Data.ToArray(), writable: false);
        // A byte order mark overrides UTF-8, so a UTF-16 file with a mark still decodes correctly.
        using var reader = new StreamReader(stream, Encoding.UTF8, detectEncodingFromByteOrderMarks: true);
        var text = reader.ReadToEnd();

        // The file name and media type appear in both markers, so the file text is clearly
        // delimited inside the message.
        return ValueTask.FromResult(new AttachmentConversionResult(
        [
            new TextContent(
                $"--- BEGIN ATTACHED FILE: {attachment.Name} ({attachment.MediaType}) ---\n{text}\n--- END ATTACHED FILE: {attachment.Name} ---")
        ]));
    }
}

public sealed class ImageAttachmentContentProvider : IAttachmentContentProvider
{
    public IReadOnlyList<string> FileExtensions { get; } =
    [
        ".png", ".jpg", ".jpeg", ".gif", ".webp", ".bmp", ".tif", ".tiff", ".avif",
        ".heic", ".svg"
    ];

    /// <summary>
    /// Only the media type is checked here, and the extension list is ignored.
    /// </summary>
    public bool CanHandle(string fileName, string mediaType) =>
        mediaType.StartsWith("image/", StringComparison.OrdinalIgnoreCase);

    public ValueTask<AttachmentConversionResult> ConvertAsync(
        ChatFileAttachment attachment,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        return ValueTask.FromResult(new AttachmentConversionResult([attachment.ToDataContent()]));
    }
}

public sealed class BinaryAttachmentContentProvider : IAttachmentContentProvider
{
    public IReadOnlyList<string> FileExtensions { get; } = [];

    /// <summary>
    /// This provider accepts every file name and media type.
    /// </summary>
    public bool CanHandle(string fileName, string mediaType) => true;

    public ValueTask<AttachmentConversionResult> ConvertAsync(
        ChatFileAttachment attachment,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        return ValueTask.FromResult(new AttachmentConversionResult(
            [attachment.ToDataContent()],
            [new ChatNotice(ChatNoticeCode.BinaryAttachment, attachment.Name)]));
    }
}
