/*
 * Contract for an input control that holds pending file attachments, exposes their display height,
 * and raises events when a paste is requested or the pending set changes.
 */
namespace TinyChat;

public interface IChatAttachmentInputControl
{
    event EventHandler<AttachmentPasteRequestedEventArgs>? AttachmentPasteRequested;
    event EventHandler? AttachmentsChanged;

    IReadOnlyList<ChatFileAttachment> PendingAttachments { get; }
    int AttachmentDisplayHeight { get; }

    void AddAttachments(IEnumerable<ChatFileAttachment> attachments);
    void ClearAttachments();
}
