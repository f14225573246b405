using System.ComponentModel;

namespace TinyChat;

/// <summary>
/// What every message control of the history shares: a sender header above the message's own
/// parts, the layout events around a change, and children kept within MaximumSize.
/// </summary>
internal abstract class ChatMessageControlBase : FlowLayoutPanel, IChatMessageControl, IChatMessageLayoutControl, IChatMessageRefreshControl
{
    private readonly Label _senderLabel;
    private IChatMessage _message;
    private bool _isReceiving;

    protected ChatMessageControlBase(IChatMessage message)
    {
        _message = message;
        _senderLabel = new Label { AutoSize = true, UseMnemonic = false, Visible = false, Text = message.Sender.Name };
        _senderLabel.Font = new Font(_senderLabel.Font, FontStyle.Bold);
        AutoSize = true;
        AutoSizeMode = AutoSizeMode.GrowAndShrink;
        FlowDirection = FlowDirection.TopDown;
        WrapContents = false;
        Padding = new Padding(6);
        Controls.Add(_senderLabel);
    }

    public event EventHandler? BeforeLayoutChange;

    public event EventHandler? AfterLayoutChange;

    public event EventHandler? SizeUpdatedWhileStreaming;

    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public IChatMessage Message
    {
        get => _message;
        set
        {
            _message = value;
            _senderLabel.Text = value.Sender.Name;
            RefreshMessageDisplay();
        }
    }

    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public Padding ContentPadding
    {
        get => Padding;
        set => Padding = value;
    }

    public void SetIsReceivingStream(bool isReceiving) => _isReceiving = isReceiving;

    public void ShowSenderHeader(bool show) => ChangeLayout(() => _senderLabel.Visible = show);

    public void RefreshMessageDisplay() => ChangeLayout(UpdateDisplay);

    /// <summary>
    /// Shows the message's current content in this control's parts.
    /// </summary>
    protected abstract void UpdateDisplay();

    /// <summary>
    /// While streaming only a change of height is reported; otherwise the change is bracketed by
    /// BeforeLayoutChange and AfterLayoutChange.
    /// </summary>
    protected void ChangeLayout(Action change)
    {
        if (_isReceiving)
        {
            var height = Height;
            change();
            PerformLayout();
            if (Height != height)
                SizeUpdatedWhileStreaming?.Invoke(this, EventArgs.Empty);
            return;
        }

        BeforeLayoutChange?.Invoke(this, EventArgs.Empty);
        change();
        PerformLayout();
        AfterLayoutChange?.Invoke(this, EventArgs.Empty);
    }

    protected override void OnLayout(LayoutEventArgs levent)
    {
        ConstrainChildren(this);
        base.OnLayout(levent);
    }

    /// <summary>
    /// A positive MaximumSize caps every child to the inner width, so labels wrap within it.
    /// </summary>
    internal static void ConstrainChildren(Control panel)
    {
        if (panel.MaximumSize.Width <= 0)
            return;

        foreach (Control child in panel.Controls)
            child.MaximumSize = new Size(Math.Max(1, panel.MaximumSize.Width - panel.Padding.Horizontal - child.Margin.Horizontal), 0);
    }
}
