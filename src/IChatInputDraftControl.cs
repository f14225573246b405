/*
 * Contract for an input control whose current draft can be cleared.
 */
namespace TinyChat;

public interface IChatInputDraftControl
{
    void ClearDraft();
}
