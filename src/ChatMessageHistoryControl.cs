/*
 * Hosts message controls in a top-down scrolling list and fixes each one's width to the view.
 * _stickToBottom records whether the view was at the bottom. It is refreshed on scroll and wheel,
 * and from BeforeLayoutChange just before a message control changes. KeepAtBottom then scrolls to
 * the end after an append, a change or a resize only while it is set. Message controls are
 * subscribed on append and unsubscribed and disposed on removal. ViewportChanged is raised after
 * resizes, scrolls, wheel turns and every layout.
 */
namespace TinyChat;

/// <summary>
/// The conversation as a top-down scrolling list of message controls as wide as the view; the
/// view stays at the bottom while messages change or grow, if it was there.
/// </summary>
internal sealed class ChatMessageHistoryControl : FlowLayoutPanel, IChatMessageHistoryControl, IChatMessageHistoryViewport
{
    /// <summary>
    /// Starts true, so the first messages are scrolled into view.
    /// </summary>
    private bool _stickToBottom = true;

    internal ChatMessageHistoryControl()
    {
        AutoScroll = true;
        FlowDirection = FlowDirection.TopDown;
        WrapContents = false;
    }

    public event EventHandler? ViewportChanged;

    public void AppendMessageControl(IChatMessageControl messageControl)
    {
        var control = (Control)messageControl;
        FitWidth(control);
        messageControl.BeforeLayoutChange += MessageControl_BeforeLayoutChange;
        messageControl.AfterLayoutChange += MessageControl_LayoutChanged;
        messageControl.SizeUpdatedWhileStreaming += MessageControl_LayoutChanged;
        Controls.Add(control);
        KeepAtBottom();
    }

    public void ClearMessageControls()
    {
        foreach (var control in Controls.OfType<IChatMessageControl>().ToList())
            Remove(control);
    }

    public void RemoveMessageControl(IChatMessage message)
    {
        // Only the first control showing this message is removed.
        if (Controls.OfType<IChatMessageControl>().FirstOrDefault(control => control.Message == message) is { } found)
            Remove(found);
    }

    /// <summary>
    /// Handlers are detached before disposal so the control no longer reaches this list.
    /// </summary>
    private void Remove(IChatMessageControl messageControl)
    {
        messageControl.BeforeLayoutChange -= MessageControl_BeforeLayoutChange;
        messageControl.AfterLayoutChange -= MessageControl_LayoutChanged;
        messageControl.SizeUpdatedWhileStreaming -= MessageControl_LayoutChanged;
        Controls.Remove((Control)messageControl);
        ((Control)messageControl).Dispose();
    }

    /// <summary>
    /// AutoScrollPosition.Y is negative, so for example Y -300, client height 200 and display
    /// height 502 give 500 &gt;= 500, which counts as the bottom; the 2-pixel slack absorbs
    /// rounding.
    /// </summary>
    internal bool IsAtBottom => -AutoScrollPosition.Y + ClientSize.Height >= DisplayRectangle.Height - 2;

    /// <summary>
    /// Captured before the change, so a message growing below the view does not itself count as
    /// scrolling away. Streaming size updates skip this step and reuse the last captured value.
    /// </summary>
    private void MessageControl_BeforeLayoutChange(object? sender, EventArgs e) => _stickToBottom = IsAtBottom;

    private void MessageControl_LayoutChanged(object? sender, EventArgs e) => KeepAtBottom();

    private void KeepAtBottom()
    {
        if (!_stickToBottom)
            return;

        // The layout runs first so DisplayRectangle includes the new sizes. A Y beyond the scroll
        // range is clamped to the last position.
        PerformLayout();
        AutoScrollPosition = new Point(0, DisplayRectangle.Height);
    }

    /// <summary>
    /// A message control is as wide as the view less its margins and room for the vertical scroll
    /// bar, so no horizontal one appears; its height follows its content.
    /// </summary>
    private void FitWidth(Control control)
    {
        // For example, width 600, a 17-pixel scroll bar, no padding and margins of 3 + 3 give 574;
        // equal minimum and maximum widths fix it while the height stays free.
        var width = Math.Max(1, Width - SystemInformation.VerticalScrollBarWidth - Padding.Horizontal - control.Margin.Horizontal);
        control.MaximumSize = new Size(width, 0);
        control.MinimumSize = new Size(width, 0);
    }

    protected override void OnResize(EventArgs eventargs)
    {
        base.OnResize(eventargs);
        // Every child is refitted, because widths are fixed values and do not follow the view.
        foreach (Control control in Controls)
            FitWidth(control);
        KeepAtBottom();
        ViewportChanged?.Invoke(this, EventArgs.Empty);
    }

    protected override void OnScroll(ScrollEventArgs se)
    {
        base.OnScroll(se);
        _stickToBottom = IsAtBottom;
        ViewportChanged?.Invoke(this, EventArgs.Empty);
    }

    protected override void OnMouseWheel(MouseEventArgs e)
    {
        base.OnMouseWheel(e);
        _stickToBottom = IsAtBottom;
        ViewportChanged?.Invoke(this, EventArgs.Empty);
    }

    protected override void OnLayout(LayoutEventArgs levent)
    {
        base.OnLayout(levent);
        ViewportChanged?.Invoke(this, EventArgs.Empty);
    }
}
