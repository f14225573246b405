/*
 * Contract for an input control that accepts a draft of text plus attachments.
 */
namespace TinyChat;

public interface IChatInputDraftEditorControl
{
    void SetDraft(string text, IEnumerable<ChatFileAttachment> attachments);
}
