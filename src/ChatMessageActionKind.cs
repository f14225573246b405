/*
 * Kinds of action a chat message can offer; Custom is the zero default.
 */
namespace TinyChat;

public enum ChatMessageActionKind
{
    Custom,
    Copy,
    CopyFormatted,
    Revert,
}
