namespace TinyChat;

/// <summary>
/// History above, input below; the input part keeps its height when the control is resized.
/// </summary>
internal sealed class ChatSplitContainerControl : SplitContainer, ISplitContainerControl, IChatSplitContainerLayoutControl
{
    internal ChatSplitContainerControl()
    {
        Orientation = Orientation.Horizontal;
        FixedPanel = FixedPanel.Panel2;
    }

    public Control HistoryPanel => Panel1;

    public Control ChatInputPanel => Panel2;

    /// <summary>
    /// The height of the input part; values that leave no room for the history are clamped.
    /// </summary>
    public int SplitterPosition
    {
        get => Height - SplitterDistance - SplitterWidth;
        set => SplitterDistance = Math.Max(Panel1MinSize, Math.Min(Height - Panel2MinSize - SplitterWidth, Height - value - SplitterWidth));
    }
}
