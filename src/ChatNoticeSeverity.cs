/*
 * The two severity levels a chat notice can have; Warning is the zero default.
 */
namespace TinyChat;

public enum ChatNoticeSeverity
{
    Warning,
    Error,
}
