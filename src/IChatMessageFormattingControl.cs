/*
 * Contract for a control whose message formatter can be replaced or set to null.
 */
using TinyChat.Messages.Formatting;

namespace TinyChat;

public interface IChatMessageFormattingControl
{
    IMessageFormatter? MessageFormatter { get; set; }
}
