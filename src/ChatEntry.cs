namespace TinyChat;

/// <summary>
/// One entry of the conversation; ChatControl replaces its content while a reply streams.
/// </summary>
public sealed class ChatEntry(ISender sender, IChatMessageContent content) : IChatMessage
{
    public ISender Sender { get; } = sender;

    public IChatMessageContent Content { get; internal set; } = content;
}
