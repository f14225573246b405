/*
 * Contract for a history view that appends and clears message controls and removes one by its
 * message.
 */
namespace TinyChat;

public interface IChatMessageHistoryControl
{
    void AppendMessageControl(IChatMessageControl messageControl);
    void ClearMessageControls();
    void RemoveMessageControl(IChatMessage message);
}
