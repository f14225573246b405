/*
 * Shows a tool call as a header row with a status icon and approval buttons, and a collapsible
 * details panel with the serialized arguments, the result and any files in the result.
 * UpdateDisplay subscribes to the current content's PropertyChanged and moves the subscription
 * when the message's content is replaced, so a new result or approval state refreshes the control;
 * Dispose drops it. Clicking the header toggles the details only while AllowExpand is set. Approve
 * and reject set ApprovalState on the content, whose change event then refreshes the header.
 */
using System.ComponentModel;
using System.Text.Json;
using Microsoft.Extensions.AI;

namespace TinyChat;

/// <summary>
/// A tool call as a header with its status, approve and reject buttons while approval is
/// pending, and details with the arguments, the result and any files in the result.
/// </summary>
internal sealed class FunctionCallMessageControl : DetailMessageControl, IFunctionCallMessageControl
{
    private readonly FlowLayoutPanel _headerRow = new() { AutoSize = true, WrapContents = false, Margin = Padding.Empty };
    private readonly LinkLabel _header = new() { AutoSize = true, UseMnemonic = false, LinkBehavior = LinkBehavior.HoverUnderline };
    private readonly Button _approve = new() { Text = FunctionCallDisplay.APPROVE_GLYPH, Size = new Size(28, 24), Visible = false };
    private readonly Button _reject = new() { Text = FunctionCallDisplay.REJECT_GLYPH, Size = new Size(28, 24), Visible = false };
    private readonly FlowLayoutPanel _details = new() { AutoSize = true, FlowDirection = FlowDirection.TopDown, WrapContents = false, Visible = false, Margin = Padding.Empty };
    private readonly DetailTextPanel _arguments = new(texts => texts.FunctionArguments);
    private readonly DetailTextPanel _result = new(texts => texts.FunctionResult);
    private FunctionCallMessageContent? _content;
    private FunctionResultContent? _shownResult;
    private FileAttachmentPreviewPanel? _preview;

    internal FunctionCallMessageControl(IChatMessage message)
        : base(message)
    {
        _headerRow.Controls.AddRange([_header, _approve, _reject]);
        _details.Controls.AddRange([_arguments, _result]);
        Controls.Add(_headerRow);
        Controls.Add(_details);
        // The toggle runs inside ChangeLayout so the history can keep its view at the bottom.
        _header.LinkClicked += (_, _) => ChangeLayout(() => _details.Visible = AllowExpand && !_details.Visible);
        _approve.Click += (_, _) => Decide(ToolApprovalState.Approved);
        _reject.Click += (_, _) => Decide(ToolApprovalState.Rejected);
        UpdateDisplay();
    }

    protected override void UpdateDisplay()
    {
        // The message's content must be a FunctionCallMessageContent; the cast throws otherwise.
        var content = (FunctionCallMessageContent)Message.Content;
        if (!ReferenceEquals(content, _content))
        {
            if (_content is not null)
                _content.PropertyChanged -= Content_PropertyChanged;
            content.PropertyChanged += Content_PropertyChanged;
            _content = content;
        }

        _header.Text = FunctionCallDisplay.GetIcon(content) + " " + FunctionCallDisplay.GetHeader(content);
        // With expanding off, the link area is empty, so the header reads as plain text and cannot
        // be clicked.
        _header.LinkArea = new LinkArea(0, AllowExpand ? _header.Text.Length : 0);
        _approve.Visible = _reject.Visible = content.ApprovalState == ToolApprovalState.Pending;
        // The &= can close the details when expanding is turned off, but never opens them.
        _details.Visible &= AllowExpand;
        // The arguments are serialized again on every refresh, so changed limits apply to them.
        _arguments.SetText(JsonSerializer.Serialize(content.FunctionCall.Arguments, AIJsonUtilities.DefaultOptions), MaximumDetailTextLength, MaximumDetailTextLines);
        // The result panel stays hidden until a result arrives.
        _result.Visible = content.Result is not null;
        if (content.Result is not { } result)
            return;

        // A string result is shown as it is; any other value is shown as JSON.
        _result.SetText(result.Result as string ?? JsonSerializer.Serialize(result.Result, AIJsonUtilities.DefaultOptions), MaximumDetailTextLength, MaximumDetailTextLines);
        // The preview is rebuilt only when a different result object arrives; the old one is
        // disposed first.
        if (!ReferenceEquals(result, _shownResult))
        {
            _shownResult = result;
            _preview?.Dispose();
            _preview = AIMessageContent.FromDisplayResult(result.Result) is { } files && FileAttachmentPreviewPanel.HasAttachments(files)
                ? new FileAttachmentPreviewPanel(files)
                : null;
            if (_preview is not null)
            {
                _details.Controls.Add(_preview);
                ChatControl.ApplyOwnerPresentation(_preview);
            }
        }
    }

    private void Decide(ToolApprovalState state)
    {
        // A decision is only taken from Pending, so a second click, or a click after the state has
        // changed elsewhere, changes nothing.
        if (_content?.ApprovalState == ToolApprovalState.Pending)
            _content.ApprovalState = state;
    }

    /// <summary>
    /// The content may change on another thread; the header is refreshed on this control's.
    /// </summary>
    private void Content_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Before the handle exists there is no thread to marshal to, so the refresh runs directly.
        // Otherwise BeginInvoke queues it without blocking the thread that raised the change.
        if (IsHandleCreated && InvokeRequired)
            BeginInvoke(new Action(RefreshMessageDisplay));
        else
            RefreshMessageDisplay();
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && _content is not null)
            _content.PropertyChanged -= Content_PropertyChanged;

        base.Dispose(disposing);
    }
}
