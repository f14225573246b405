/*
 * Contract for a control that shows one message, raises events before and after layout changes,
 * and switches streaming mode.
 */
namespace TinyChat;

public interface IChatMessageControl
{
    event EventHandler BeforeLayoutChange, AfterLayoutChange;
    event EventHandler SizeUpdatedWhileStreaming; // 当流式更新影响布局大小时触发
    IChatMessage Message { get; set; }

    void SetIsReceivingStream(bool isReceiving);
    void ShowSenderHeader(bool show);
}
