/*
 * Contents and optional notices are copied into arrays when a conversion result is built. The
 * rejected-file event args carry the file name, the exception and a settable Handled flag.
 */
using Microsoft.Extensions.AI;

namespace TinyChat;

public sealed class AttachmentConversionResult
{
    public AttachmentConversionResult(
        IEnumerable<AIContent> contents,
        IEnumerable<ChatNotice>? notices = null)
    {
        Contents = contents.ToArray();
        // Null notices become an empty list.
        Notices = notices?.ToArray() ?? [];
    }

    public IReadOnlyList<AIContent> Contents { get; }

    public IReadOnlyList<ChatNotice> Notices { get; }
}

public sealed class AttachmentRejectedEventArgs(
    string fileName,
    Exception exception) : EventArgs
{
    public string FileName { get; } = fileName;

    public Exception Exception { get; } = exception;

    public bool Handled { get; set; }
}
