/*
 * Shows one chat notice as an icon and a text control in a single non-wrapping row. Setting
 * Message fills the text, accessible names and tooltips from the localized notice between
 * BeforeLayoutChange and AfterLayoutChange. OnLayout then caps the text width so the text fits
 * beside the icon.
 */
using System.ComponentModel;

namespace TinyChat;

internal sealed class ChatNoticeControl : FlowLayoutPanel, IChatMessageControl, IChatMessageLayoutControl
{
    private readonly Control _icon;
    private readonly Control _text;
    private readonly IAttachmentToolTip _toolTip;
    private readonly Func<ChatNotice, string> _localize;
    private IChatMessage _message;

    internal ChatNoticeControl(
        IChatMessage message,
        Control icon,
        Func<ChatNotice, string> localize,
        IAttachmentToolTip toolTip,
        Control text = null)
    {
        _icon = icon;
        // A Label is made when no text control is passed; turning UseMnemonic off keeps ampersands
        // shown as written.
        _text = text ?? new Label
        {
            AutoSize = true,
            UseMnemonic = false,
            Margin = Padding.Empty,
        };
        _localize = localize;
        _toolTip = toolTip;
        AutoSize = true;
        AutoSizeMode = AutoSizeMode.GrowOnly;
        WrapContents = false;
        Controls.Add(_icon);
        Controls.Add(_text);
        Message = message;
    }

    public event EventHandler BeforeLayoutChange;

    public event EventHandler AfterLayoutChange;

    public event EventHandler SizeUpdatedWhileStreaming
    {
        // Subscriptions are dropped, so handlers added here are never called.
        add { }
        remove { }
    }

    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public Padding ContentPadding
    {
        get => Padding;
        set => Padding = value;
    }

    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public IChatMessage Message
    {
        get => _message;
        set
        {
            // Both events fire even when the content is not a notice, and in that case the shown
            // text stays as it was.
            BeforeLayoutChange?.Invoke(this, EventArgs.Empty);
            _message = value;

            if (value?.Content is ChatNoticeMessageContent content)
            {
                var text = ChatLocalization.IncludeException(
                    _localize(content.Notice),
                    content.Notice);
                // When the notice has a non-default code and a file name, the row shows only the file
                // name and the full localized text moves to the tooltip and accessible name.
                _text.Text = content.Notice.Code != default
                    ? content.Notice.FileName ?? text
                    : text;
                AccessibleName = text;
                _icon.AccessibleName = text;
                _toolTip.Set(_icon, string.Empty, text);
                _toolTip.Set(_text, string.Empty, text);
            }

            PerformLayout();
            AfterLayoutChange?.Invoke(this, EventArgs.Empty);
        }
    }

    protected override void OnLayout(LayoutEventArgs e)
    {
        if (_text is not null && _icon is not null)
        {
            // Example: a width of 300, padding of 8, an icon of 16 with margins of 6 and text
            // margins of 0 give 270; any result under 1 becomes 1.
            var viewportWidth = MaximumSize.Width > 0
                ? MaximumSize.Width
                : ClientSize.Width;
            var maxWidth = Math.Max(
                1,
                viewportWidth - Padding.Horizontal - _icon.Width - _icon.Margin.Horizontal
                    - _text.Margin.Horizontal);
            // A height of 0 leaves the height open, so an auto-sized Label wraps at this width;
            // other text controls are given the width outright.
            _text.MaximumSize = new Size(maxWidth, 0);
            if (_text is not Label)
            {
                _text.Width = maxWidth;
            }
        }

        base.OnLayout(e);
    }

    public void SetIsReceivingStream(bool isReceiving)
    {
    }

    public void ShowSenderHeader(bool show)
    {
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // This control owns the tooltip it was given and disposes it.
            _toolTip.Dispose();
        }

        base.Dispose(disposing);
    }
}
