/*
 * Collects a draft of text and pending file attachments and raises events for the owner to act on;
 * it sends nothing itself. Enter and the send button go through Send, which raises MessageSending,
 * and Ctrl+V may raise AttachmentPasteRequested instead of pasting. While SetIsReceivingStream
 * reports a reply, the button raises CancellationRequested. The pending list and the cards in the
 * attachment row are kept in step by AddAttachments, RemoveAttachment and ClearAttachments, each
 * of which raises AttachmentsChanged. Notices sit in their own row and are removed by file name or
 * all at once by ClearDraft.
 */
using System.ComponentModel;

namespace TinyChat;

/// <summary>
/// The multiline editor and its send button, with a row of notices and a row of attachment cards
/// above. Enter sends, Shift+Enter breaks the line.
/// </summary>
internal sealed class ChatInputControl : UserControl, IChatInputControl, IChatAttachmentInputControl, IChatAttachmentNoticeInput,
    IChatInputAppearanceControl, IChatInputDraftControl, IChatInputDraftEditorControl, IChatInputLayoutControl
{
    private const string SEND_GLYPH = "➤";
    private const string STOP_GLYPH = "■";

    private readonly TextBox _editor = new() { Dock = DockStyle.Fill, Multiline = true, AcceptsReturn = true, ScrollBars = ScrollBars.Vertical };
    private readonly Label _placeholder = new() { AutoSize = true, ForeColor = SystemColors.GrayText, Location = new Point(2, 2) };
    private readonly Button _sendButton = new() { Dock = DockStyle.Right, Width = 44, Text = SEND_GLYPH };
    private readonly FlowLayoutPanel _attachmentRow = new() { Dock = DockStyle.Top, AutoSize = true, Visible = false };
    private readonly FlowLayoutPanel _noticeRow = new() { Dock = DockStyle.Top, AutoSize = true, FlowDirection = FlowDirection.TopDown, WrapContents = false, Visible = false };
    private readonly List<ChatFileAttachment> _pendingAttachments = [];
    private bool _isReceiving;
    private bool _allowCancellation;

    internal ChatInputControl()
    {
        // The placeholder is a child of the editor, so it is drawn inside the text area rather
        // than over a sibling.
        _editor.Controls.Add(_placeholder);
        // WinForms docks the last added control first, so the notice row takes the very top, the
        // attachment row goes under it, the button takes the right edge and the editor fills the
        // rest; reordering these adds changes that layout.
        Controls.Add(_editor);
        Controls.Add(_sendButton);
        Controls.Add(_attachmentRow);
        Controls.Add(_noticeRow);
        _placeholder.Click += (_, _) => _editor.Focus();
        // Setting Text in SetDraft or ClearDraft also raises TextChanged, so the placeholder
        // follows drafts set in code too.
        _editor.TextChanged += (_, _) => _placeholder.Visible = _editor.TextLength == 0;
        _editor.KeyDown += Editor_KeyDown;
        _sendButton.Click += (_, _) =>
        {
            // While receiving, the button is a stop button; SetIsReceivingStream disables it when
            // cancellation is not allowed, so this branch only runs when it is.
            if (_isReceiving)
                CancellationRequested?.Invoke(this, EventArgs.Empty);
            else
                Send();
        };
    }

    public event EventHandler? CancellationRequested;

    public event EventHandler<MessageSendingEventArgs>? MessageSending;

    public event EventHandler<AttachmentPasteRequestedEventArgs>? AttachmentPasteRequested;

    public event EventHandler? AttachmentsChanged;

    public IReadOnlyList<ChatFileAttachment> PendingAttachments => _pendingAttachments;

    /// <summary>
    /// An empty row counts as 0 even though its preferred size could include padding.
    /// </summary>
    public int AttachmentDisplayHeight => RowHeight(_attachmentRow) + RowHeight(_noticeRow);

    public bool HasAttachmentNotices => _noticeRow.Controls.Count > 0;

    [Category("Appearance")]
    public Color EditorBackColor
    {
        get => _editor.BackColor;
        // The placeholder gets the same background so no differently coloured box shows over the
        // editor.
        set => _editor.BackColor = _placeholder.BackColor = value;
    }

    [Category("Appearance")]
    public Color EditorForeColor
    {
        get => _editor.ForeColor;
        set => _editor.ForeColor = value;
    }

    [Category("Appearance")]
    public BorderStyle EditorBorderStyle
    {
        get => _editor.BorderStyle;
        set => _editor.BorderStyle = value;
    }

    /// <summary>
    /// net48's TextBox has no placeholder, so a grey label lies over the empty editor.
    /// </summary>
    [Category("Appearance")]
    [Localizable(true)]
    public string PlaceholderText
    {
        get => _placeholder.Text;
        set => _placeholder.Text = value;
    }

    [Category("Layout")]
    public Padding ContentPadding
    {
        get => Padding;
        set => Padding = value;
    }

    /// <summary>
    /// For example, (true, false) keeps the send glyph and disables the button, (true, true) shows
    /// the stop glyph and enables it, and (false, any) restores the send glyph, enabled, with
    /// cancellation off.
    /// </summary>
    public void SetIsReceivingStream(bool isReceiving, bool allowCancellation)
    {
        _isReceiving = isReceiving;
        _allowCancellation = isReceiving && allowCancellation;
        _sendButton.Text = _allowCancellation ? STOP_GLYPH : SEND_GLYPH;
        _sendButton.Enabled = !isReceiving || allowCancellation;
    }

    /// <summary>
    /// Each card is given RemoveAttachment as its removal callback. Row visibility is set once
    /// after the loop, and AttachmentsChanged is raised even for an empty sequence.
    /// </summary>
    public void AddAttachments(IEnumerable<ChatFileAttachment> attachments)
    {
        foreach (var attachment in attachments)
        {
            _pendingAttachments.Add(attachment);
            var card = new AttachmentCard(attachment, RemoveAttachment);
            _attachmentRow.Controls.Add(card);
            ChatControl.ApplyOwnerPresentation(card);
        }

        _attachmentRow.Visible = _attachmentRow.Controls.Count > 0;
        AttachmentsChanged?.Invoke(this, EventArgs.Empty);
    }

    public void ClearAttachments()
    {
        _pendingAttachments.Clear();
        // The loop runs over a copy because disposing a card removes it from the row's collection.
        foreach (Control card in _attachmentRow.Controls.Cast<Control>().ToList())
            card.Dispose();
        _attachmentRow.Visible = false;
        AttachmentsChanged?.Invoke(this, EventArgs.Empty);
    }

    public void AddAttachmentNotice(Control notice)
    {
        _noticeRow.Controls.Add(notice);
        _noticeRow.Visible = true;
    }

    /// <summary>
    /// Only notices that are message controls with notice content for this exact file name are
    /// disposed; other notices stay. The row hides when none remain.
    /// </summary>
    public void ClearAttachmentNotices(string fileName)
    {
        foreach (var notice in _noticeRow.Controls.OfType<IChatMessageControl>().ToList())
        {
            if (notice.Message.Content is ChatNoticeMessageContent content && content.Notice.FileName == fileName)
                ((Control)notice).Dispose();
        }

        _noticeRow.Visible = HasAttachmentNotices;
    }

    /// <summary>
    /// Clearing before adding replaces the attachments instead of merging them, so
    /// AttachmentsChanged is raised twice. The caret goes to the end of the new text.
    /// </summary>
    public void SetDraft(string text, IEnumerable<ChatFileAttachment> attachments)
    {
        _editor.Text = text;
        _editor.SelectionStart = _editor.TextLength;
        ClearAttachments();
        AddAttachments(attachments);
    }

    /// <summary>
    /// Unlike ClearAttachmentNotices, this disposes every notice, whatever its file.
    /// </summary>
    public void ClearDraft()
    {
        _editor.Clear();
        foreach (Control notice in _noticeRow.Controls.Cast<Control>().ToList())
            notice.Dispose();
        _noticeRow.Visible = false;
        ClearAttachments();
    }

    /// <summary>
    /// The list drops the first entry equal to the card's attachment. Notices are cleared by name,
    /// so those of another attachment with the same name go as well.
    /// </summary>
    private void RemoveAttachment(AttachmentCard card)
    {
        _pendingAttachments.Remove(card.Attachment);
        card.Dispose();
        ClearAttachmentNotices(card.Attachment.Name);
        _attachmentRow.Visible = _attachmentRow.Controls.Count > 0;
        AttachmentsChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Nothing is sent while a reply is received, nor when text and attachments are both empty.
    /// </summary>
    private void Send()
    {
        // Whitespace-only text with no attachments counts as empty. The text is not trimmed, and
        // the editor keeps it until ClearDraft or SetDraft.
        if (_isReceiving || (string.IsNullOrWhiteSpace(_editor.Text) && _pendingAttachments.Count == 0))
            return;

        // The attachments are copied, so later changes to the pending list do not reach the event
        // arguments.
        MessageSending?.Invoke(this, new MessageSendingEventArgs(_editor.Text, [.. _pendingAttachments]));
    }

    private void Editor_KeyDown(object? sender, KeyEventArgs e)
    {
        // KeyData must equal Enter exactly, so Shift+Enter carries the Shift flag, falls through
        // and lets the editor break the line. Suppressing the key press keeps Enter from typing a
        // newline.
        if (e.KeyData == Keys.Enter)
        {
            e.SuppressKeyPress = true;
            Send();
        }
        else if (e.KeyData == (Keys.Control | Keys.V))
        {
            // Files and bitmaps become attachments; text whose line endings differ is pasted
            // normalized; anything else is left to the editor.
            if (ClipboardAttachmentHelper.GetClipboardAttachmentData() is { } data)
            {
                // Suppressed, so the editor does not also paste the clipboard's text form.
                e.SuppressKeyPress = true;
                AttachmentPasteRequested?.Invoke(this, new AttachmentPasteRequestedEventArgs(data));
            }
            else if (ClipboardText.GetTextToNormalize() is { } text)
            {
                e.SuppressKeyPress = true;
                // Replaces the selection, or inserts at the caret when nothing is selected.
                _editor.SelectedText = text;
            }
        }
    }

    /// <summary>
    /// Measures the row at its current width, at least 1 so a row not yet laid out can still be
    /// measured. A height of 0 in the proposed size leaves the height unbounded.
    /// </summary>
    private static int RowHeight(Control row)
        => row.Controls.Count == 0 ? 0 : row.GetPreferredSize(new Size(Math.Max(1, row.Width), 0)).Height;
}
