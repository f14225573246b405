/*
 * Shows one detail text, optionally under a bold title, shortened by
 * DetailTextTruncation.TryTruncate. The link below appears only when the text was cut, and it
 * opens the whole text kept in _fullText. The title and link text come from default
 * ChatDisplayTexts until ApplyPresentation passes the owner's texts.
 */
namespace TinyChat;

/// <summary>
/// A detail text under an optional title, cut by DetailTextTruncation; where it was cut a link
/// opens the full text in FullTextDialog. Serves the function call and reasoning controls.
/// </summary>
internal sealed class DetailTextPanel : FlowLayoutPanel, IChatPresentationControl
{
    private static readonly ChatDisplayTexts _defaultTexts = new();
    private readonly Func<ChatDisplayTexts, string>? _title;
    private readonly Label? _titleLabel;
    private readonly Label _text = new() { AutoSize = true, UseMnemonic = false, Margin = new Padding(0, 2, 0, 2) };
    private readonly LinkLabel _showFullText = new() { AutoSize = true, Visible = false, Margin = Padding.Empty };
    private string _fullText = string.Empty;

    internal DetailTextPanel(Func<ChatDisplayTexts, string>? title)
    {
        _title = title;
        AutoSize = true;
        AutoSizeMode = AutoSizeMode.GrowAndShrink;
        FlowDirection = FlowDirection.TopDown;
        WrapContents = false;
        Margin = Padding.Empty;
        if (title is not null)
        {
            _titleLabel = new Label { AutoSize = true, Margin = new Padding(0, 4, 0, 0) };
            _titleLabel.Font = new Font(_titleLabel.Font, FontStyle.Bold);
            Controls.Add(_titleLabel);
        }

        Controls.Add(_text);
        Controls.Add(_showFullText);
        _showFullText.LinkClicked += (_, _) =>
        {
            // The dialog is titled with the title label, or with the link text when there is no
            // title, and is disposed once it closes.
            using var dialog = new FullTextDialog(_titleLabel?.Text ?? _showFullText.Text, _fullText, Font);
            dialog.ShowDialog(FindForm());
        };
        SetTexts(_defaultTexts);
    }

    internal void SetText(string text, int maximumLength, int maximumLines)
    {
        _fullText = text;
        // The link's visibility is reset from the truncation result on every call, so shorter new
        // text hides it again.
        _showFullText.Visible = DetailTextTruncation.TryTruncate(text, maximumLength, maximumLines, out var shortened);
        _text.Text = shortened;
    }

    public void ApplyPresentation(ChatControl owner) => SetTexts(owner.DisplayTexts);

    private void SetTexts(ChatDisplayTexts texts)
    {
        // Both are set together in the constructor; a panel built without a title never gets one.
        if (_titleLabel is not null && _title is not null)
            _titleLabel.Text = _title(texts);
        _showFullText.Text = texts.ShowFullText;
    }

    protected override void OnLayout(LayoutEventArgs levent)
    {
        // Uses the message controls' width cap so detail labels wrap within the message.
        ChatMessageControlBase.ConstrainChildren(this);
        base.OnLayout(levent);
    }
}
