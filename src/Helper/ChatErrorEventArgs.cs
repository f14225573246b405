/*
 * Carries an exception to error event handlers; Handled starts false and any handler may set it.
 */
namespace TinyChat.Helper;

public class ChatErrorEventArgs(Exception exception) : EventArgs
{
    public Exception Exception { get; } = exception;
    public bool Handled { get; set; }
}
