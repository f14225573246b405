/*
 * Formats either message content or a plain string into a display string.
 */
namespace TinyChat.Messages.Formatting;

public interface IMessageFormatter
{
    string Format(IChatMessageContent content);
    string Format(string content);
}
