/*
 * Contract for a control that refreshes its message display on request.
 */
namespace TinyChat;

public interface IChatMessageRefreshControl
{
    void RefreshMessageDisplay();
}
