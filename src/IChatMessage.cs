/*
 * A chat message pairs its sender with its content.
 */
namespace TinyChat;

public interface IChatMessage
{
    ISender Sender { get; }
    IChatMessageContent Content { get; }
}
