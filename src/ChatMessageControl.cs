/*
 * Shows one message as wrapping text, an optional preview of its files and a row of action
 * buttons, laid out top-down under the base's sender header. UpdateDisplay runs at construction
 * and through RefreshMessageDisplay whenever the message or the formatter changes. It rewrites the
 * text every time but rebuilds the preview only when the content object itself is replaced.
 * Setting MessageFormatter also rebuilds the buttons, because CopyFormatted is offered only while
 * a formatter is set.
 */
using Microsoft.Extensions.AI;
using TinyChat.Messages.Formatting;

namespace TinyChat;

/// <summary>
/// A message as wrapping text, formatted where a formatter is set, with its files and a row of
/// action buttons.
/// </summary>
internal sealed class ChatMessageControl : ChatMessageControlBase, IChatMessageFormattingControl
{
    private readonly Label _text = new() { AutoSize = true, UseMnemonic = false, Margin = new Padding(0, 2, 0, 2) };
    private readonly FlowLayoutPanel _actions = new() { AutoSize = true, WrapContents = false, Margin = Padding.Empty };
    private readonly IReadOnlyList<ChatMessageAction> _messageActions;
    private IMessageFormatter? _messageFormatter;
    private FileAttachmentPreviewPanel? _preview;
    private IChatMessageContent? _previewContent;

    internal ChatMessageControl(IChatMessage message, IReadOnlyList<ChatMessageAction> actions)
        : base(message)
    {
        _messageActions = actions;
        Controls.Add(_text);
        Controls.Add(_actions);
        UpdateDisplay();
        CreateActionButtons();
    }

    public IMessageFormatter? MessageFormatter
    {
        get => _messageFormatter;
        set
        {
            _messageFormatter = value;
            CreateActionButtons();
            RefreshMessageDisplay();
        }
    }

    protected override void UpdateDisplay()
    {
        var content = Message.Content;
        // The formatter's result is used first; if there is no formatter or it returns null, the
        // content's own value as a string is used, else empty text.
        _text.Text = MessageFormatter?.Format(content) ?? content.Content?.ToString() ?? string.Empty;

        // The files change only with the content, so streamed text does not rebuild them.
        if (ReferenceEquals(content, _previewContent))
            return;

        _previewContent = content;
        // A preview is built only for user content with at least one attachment or for a reply
        // that holds attachments. Otherwise it is null, and the old preview is still disposed
        // below, so none remains.
        var preview = content switch
        {
            FileAttachmentMessageContent { Attachments.Count: > 0 } files => new FileAttachmentPreviewPanel(files),
            AIMessageContent reply when FileAttachmentPreviewPanel.HasAttachments(reply) => new FileAttachmentPreviewPanel(reply),
            _ => null,
        };
        _preview?.Dispose();
        _preview = preview;
        if (preview is not null)
        {
            Controls.Add(preview);
            // Taking the action row's index puts the preview before the actions in the top-down
            // flow, so the buttons stay last.
            Controls.SetChildIndex(preview, Controls.IndexOf(_actions));
            ChatControl.ApplyOwnerPresentation(preview);
        }
    }

    /// <summary>
    /// CopyFormatted is offered only while a formatter is set.
    /// </summary>
    private void CreateActionButtons()
    {
        // The old buttons are disposed over a copy of the collection, because disposing removes
        // them from it.
        foreach (Control button in _actions.Controls.Cast<Control>().ToList())
            button.Dispose();
        foreach (var action in _messageActions.Where(action => action.Kind != ChatMessageActionKind.CopyFormatted || MessageFormatter is not null))
            _actions.Controls.Add(CreateActionButton(action));
    }

    /// <summary>
    /// A glyph is used only when the action has no image, and kinds without their own glyph get a
    /// bullet. AccessibleName carries the kind's name so the button is still named when only an
    /// image shows.
    /// </summary>
    private static Button CreateActionButton(ChatMessageAction action)
    {
        var button = new Button
        {
            FlatStyle = FlatStyle.Flat,
            Size = new Size(28, 24),
            Margin = new Padding(0, 0, 2, 0),
            AccessibleName = action.Kind.ToString(),
            Image = action.Image,
            Text = action.Image is not null ? string.Empty : action.Kind switch
            {
                ChatMessageActionKind.Copy => "❐",
                ChatMessageActionKind.CopyFormatted => "❏",
                ChatMessageActionKind.Revert => "↶",
                _ => "•",
            },
        };
        button.FlatAppearance.BorderSize = 0;
        button.Click += (_, _) => action.Execute();
        return button;
    }
}
