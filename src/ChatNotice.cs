using System;

namespace TinyChat;

/// <summary>
/// Represents a transient, non-fatal notice that TinyChat can emit without using <see cref="Exception"/>.
/// </summary>
/// <param name="Code">Stable machine-readable notice code.</param>
/// <param name="FileName">The file related to the notice, when applicable.</param>
/// <param name="Limit">The configured limit related to the notice, when applicable.</param>
/// <param name="Exception">The exception that produced the notice, when applicable.</param>
public sealed record ChatNotice(
    ChatNoticeCode Code,
    string? FileName = null,
    long? Limit = null,
    Exception? Exception = null)
{
    /// <summary>
    /// Gets the recommended presentation severity for the notice.
    /// </summary>
    public ChatNoticeSeverity Severity
        => Code is ChatNoticeCode.BinaryAttachment or ChatNoticeCode.DocumentTruncated
            ? ChatNoticeSeverity.Warning
            : ChatNoticeSeverity.Error;
}
