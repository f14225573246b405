/*
 * Contract for a chat input that raises send and cancel events and switches its streaming state.
 */
namespace TinyChat;

public interface IChatInputControl
{
    event EventHandler CancellationRequested;
    event EventHandler<MessageSendingEventArgs> MessageSending;

    void SetIsReceivingStream(bool isReceiving, bool allowCancellation);
}
