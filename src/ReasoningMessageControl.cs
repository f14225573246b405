/*
 * Shows the model's reasoning as a header link that toggles a detail panel. UpdateDisplay joins
 * the text of every TextReasoningContent in the message's AI content with line breaks and passes
 * it to the panel with the truncation limits. Other content kinds contribute nothing, and content
 * that is not AIMessageContent gives empty text.
 */
using Microsoft.Extensions.AI;

namespace TinyChat;

/// <summary>
/// The model's reasoning behind a Reasoning header that opens the reasoning text.
/// </summary>
internal sealed class ReasoningMessageControl : DetailMessageControl, IReasoningMessageControl, IChatPresentationControl
{
    private readonly LinkLabel _header = new() { AutoSize = true, LinkBehavior = LinkBehavior.HoverUnderline, Text = ChatLocalization.GetString("Reasoning") };
    private readonly DetailTextPanel _detail = new(null) { Visible = false };

    internal ReasoningMessageControl(IChatMessage message)
        : base(message)
    {
        Controls.Add(_header);
        Controls.Add(_detail);
        _header.LinkClicked += (_, _) => ChangeLayout(() => _detail.Visible = AllowExpand && !_detail.Visible);
        UpdateDisplay();
    }

    public void ApplyPresentation(ChatControl owner)
    {
        // The owner's text replaces the initial header, and the refresh makes the link area match
        // its new length.
        _header.Text = owner.DisplayTexts.Reasoning;
        RefreshMessageDisplay();
    }

    protected override void UpdateDisplay()
    {
        var contents = (Message.Content as AIMessageContent)?.Contents ?? [];
        _header.LinkArea = new LinkArea(0, AllowExpand ? _header.Text.Length : 0);
        _detail.Visible &= AllowExpand;
        _detail.SetText(string.Join(Environment.NewLine, contents.OfType<TextReasoningContent>().Select(content => content.Text)), MaximumDetailTextLength, MaximumDetailTextLines);
    }
}
