namespace TinyChat;

/// <summary>
/// A sender known by its name; two senders with the same name are the same sender.
/// </summary>
public sealed record ChatSender(string Name) : ISender;
