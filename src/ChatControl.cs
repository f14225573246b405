/*
 * Hosts a chat conversation. The constructor builds the split, history and input parts through
 * virtual factories, docks them and subscribes to the input's send, cancel, paste and attachment
 * events. A send appends the user's entry and starts RequestReplyAsync, which rebuilds the whole
 * history as Microsoft.Extensions.AI messages and streams the update contents through
 * AddReplyContent into text or reasoning segments and tool-call entries. _messages is the one
 * history list that display, request building, revert and call lookup all share. An approval
 * request sets _awaitingApprovals; once no call is pending and no reply is running,
 * ContinueAfterApprovals sends the decisions in a new request.
 */
using System.ComponentModel;
using System.Drawing.Imaging;
using Microsoft.Extensions.AI;
using TinyChat.Messages.Formatting;

namespace TinyChat;

/// <summary>
/// Shows a conversation, takes typed text and pasted files, and streams the reply of a language
/// model. The history, input and split parts come from protected virtual factories, so a host can
/// hand in its own implementations of the public interfaces.
/// </summary>
public class ChatControl : UserControl
{
    /// <summary>
    /// The conversation in display order; AddMessage appends each entry together with its control,
    /// and Revert removes both.
    /// </summary>
    private readonly List<IChatMessage> _messages = [];
    /// <summary>
    /// Keyed by attachment instance; it is filled when a file is pasted and read by
    /// CreateRequestMessages, which sends raw DataContent for any file without an entry.
    /// </summary>
    private readonly Dictionary<ChatFileAttachment, AttachmentConversionResult> _conversions = [];
    private readonly Button _scrollToTopButton = new() { Text = "▲", Size = new Size(28, 28), Visible = false };
    private readonly Button _scrollToBottomButton = new() { Text = "▼", Size = new Size(28, 28), Visible = false };
    private readonly CoalescedUiUpdate _scrollButtonsUpdate;
    private readonly CoalescedUiUpdate _replyUpdate;
    private IMessageFormatter? _messageFormatter;
    /// <summary>
    /// This is non-null only while RequestReplyAsync runs; the input's cancel request, Revert and
    /// ContinueAfterApprovals all check it.
    /// </summary>
    private CancellationTokenSource? _cancellation;
    /// <summary>
    /// This is the assistant message now being streamed into; null between segments, so the next
    /// content opens a new message.
    /// </summary>
    private IChatMessageControl? _segmentControl;
    /// <summary>
    /// These are the parts of the open segment; the entry's content is rebuilt from this list after
    /// each append.
    /// </summary>
    private List<AIContent> _segmentContents = [];
    /// <summary>
    /// Set when a streamed approval request arrives; cleared when the follow-up request starts or
    /// on Revert.
    /// </summary>
    private bool _awaitingApprovals;
    /// <summary>
    /// This is the attachment height already added to the splitter position, so UpdateInputHeight
    /// applies only the change.
    /// </summary>
    private int _attachmentDisplayHeight;

    public ChatControl()
    {
        // The factories are virtual and called from this constructor, so an override runs before
        // the derived class's constructor body and cannot rely on that class's fields.
        SplitContainerControl = CreateSplitContainerControl();
        MessageHistoryControl = CreateMessageHistoryControl();
        InputControl = CreateInputControl();

        var split = (Control)SplitContainerControl;
        split.Dock = DockStyle.Fill;
        Controls.Add(split);
        var history = (Control)MessageHistoryControl;
        history.Dock = DockStyle.Fill;
        SplitContainerControl.HistoryPanel.Controls.Add(history);
        SplitContainerControl.HistoryPanel.Controls.Add(_scrollToTopButton);
        SplitContainerControl.HistoryPanel.Controls.Add(_scrollToBottomButton);
        // The scroll buttons share the panel with the filled history control, so they are brought
        // in front to float over it.
        _scrollToTopButton.BringToFront();
        _scrollToBottomButton.BringToFront();
        var input = (Control)InputControl;
        input.Dock = DockStyle.Fill;
        SplitContainerControl.ChatInputPanel.Controls.Add(input);
        // This is the starting position; UpdateInputHeight later shifts it by changes in
        // attachment height.
        SplitContainerControl.SplitterPosition = 80;

        _scrollButtonsUpdate = new CoalescedUiUpdate(this, RefreshScrollButtons);
        // The callback looks up the segment current at run time, so it does nothing when no
        // segment is open.
        _replyUpdate = new CoalescedUiUpdate(this, () => (_segmentControl as IChatMessageRefreshControl)?.RefreshMessageDisplay());
        _scrollToTopButton.Click += (_, _) => ScrollHistory(toBottom: false);
        _scrollToBottomButton.Click += (_, _) => ScrollHistory(toBottom: true);
        // Only a history that reports viewport changes refreshes the buttons on scrolling;
        // otherwise they refresh only after their own clicks.
        if (MessageHistoryControl is IChatMessageHistoryViewport viewport)
            viewport.ViewportChanged += (_, _) => _scrollButtonsUpdate.Queue();

        InputControl.MessageSending += InputControl_MessageSending;
        // Outside a running reply _cancellation is null, so a cancel request does nothing.
        InputControl.CancellationRequested += (_, _) => _cancellation?.Cancel();
        if (InputControl is IChatAttachmentInputControl attachmentInput)
        {
            attachmentInput.AttachmentPasteRequested += InputControl_AttachmentPasteRequested;
            attachmentInput.AttachmentsChanged += (_, _) => UpdateInputHeight();
        }

        // Any change to a text or an appearance value re-applies presentation to the whole control
        // tree.
        DisplayTexts.Changed += (_, _) => ApplyPresentation();
        AttachmentAppearance.Changed += (_, _) => ApplyPresentation();
    }

    public event EventHandler<ChatOptionsRequestedEventArgs>? ChatOptionsRequested;

    public event EventHandler<ToolApprovalRequestedEventArgs>? ToolApprovalRequested;

    public event EventHandler<ConversationRevertedEventArgs>? ConversationReverted;

    public event EventHandler<ChatNoticeEventArgs>? NoticeRaised;

    [Browsable(false)]
    public ISplitContainerControl SplitContainerControl { get; }

    [Browsable(false)]
    public IChatMessageHistoryControl MessageHistoryControl { get; }

    [Browsable(false)]
    public IChatInputControl InputControl { get; }

    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public IChatClient? ChatClient { get; set; }

    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public ChatOptions? ChatOptions { get; set; }

    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public ISender Sender { get; set; } = new ChatSender("You");

    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public ISender AssistantSender { get; set; } = new ChatSender("Assistant");

    /// <summary>
    /// Pushed into every message control that formats; null shows the plain text.
    /// </summary>
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public IMessageFormatter? MessageFormatter
    {
        get => _messageFormatter;
        set
        {
            _messageFormatter = value;
            // The walk covers the whole tree, so message controls that already exist get the new
            // formatter too, not only later ones.
            ForEachControl(this, control =>
            {
                if (control is IChatMessageFormattingControl formatting)
                    formatting.MessageFormatter = value;
            });
        }
    }

    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public ISkillCallRecognizer SkillCallRecognizer { get; set; } = new DefaultSkillCallRecognizer();

    /// <summary>
    /// Tried in order; the first that can handle a file converts it.
    /// </summary>
    [Browsable(false)]
    public IList<IAttachmentContentProvider> AttachmentContentProviders { get; } =
        [new TextAttachmentContentProvider(), new ImageAttachmentContentProvider(), new BinaryAttachmentContentProvider()];

    [DefaultValue(true)]
    public bool AllowAttachments { get; set; } = true;

    /// <summary>
    /// The largest file, in bytes, that is accepted as an attachment.
    /// </summary>
    [DefaultValue(20L * 1024 * 1024)]
    public long MaximumAttachmentSize { get; set; } = 20L * 1024 * 1024;

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    public ChatDisplayTexts DisplayTexts { get; } = new();

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    public AttachmentAppearance AttachmentAppearance { get; } = new();

    [Browsable(false)]
    public IReadOnlyList<IChatMessage> Messages => _messages;

    protected virtual ISplitContainerControl CreateSplitContainerControl() => new ChatSplitContainerControl();

    protected virtual IChatMessageHistoryControl CreateMessageHistoryControl() => new ChatMessageHistoryControl();

    protected virtual IChatInputControl CreateInputControl() => new ChatInputControl();

    /// <summary>
    /// Notices, tool calls and reasoning get controls of their own; everything else shows as text.
    /// </summary>
    protected virtual IChatMessageControl CreateMessageControl(IChatMessage message) => message.Content switch
    {
        ChatNoticeMessageContent => CreateNoticeControl(message),
        FunctionCallMessageContent => new FunctionCallMessageControl(message),
        AIMessageContent { Contents.Count: > 0 } reply when reply.Contents.All(content => content is TextReasoningContent) => new ReasoningMessageControl(message),
        _ => new ChatMessageControl(message, CreateMessageActions(message)),
    };

    public IChatMessageControl AddMessage(ISender sender, IChatMessageContent content)
    {
        // Wrapping the content in a ChatEntry lets streaming replace its Content later.
        var message = new ChatEntry(sender, content);
        var control = CreateMessageControl(message);
        // A header shows on the first message and whenever the sender differs, by Equals, from the
        // previous message's sender; two user messages in a row show one header.
        control.ShowSenderHeader(_messages.Count == 0 || !Equals(_messages[^1].Sender, sender));
        if (control is IChatMessageFormattingControl formatting)
            formatting.MessageFormatter = MessageFormatter;
        _messages.Add(message);
        MessageHistoryControl.AppendMessageControl(control);
        // Only the new control's subtree is walked, not the whole ChatControl.
        ApplyPresentation((Control)control);
        return control;
    }

    /// <summary>
    /// Calls every presentation control of the whole tree, so new texts and appearance show.
    /// </summary>
    public void ApplyPresentation() => ApplyPresentation(this);

    internal void ApplyPresentation(Control root) => ForEachControl(root, control =>
    {
        if (control is IChatPresentationControl presentation)
            presentation.ApplyPresentation(this);
    });

    /// <summary>
    /// Applies the presentation of the ChatControl that holds the control, if one does yet.
    /// </summary>
    internal static void ApplyOwnerPresentation(Control control)
    {
        // Walks up the parents and uses the nearest ChatControl; a control not yet placed under
        // one is left unchanged.
        for (var parent = control.Parent; parent is not null; parent = parent.Parent)
        {
            if (parent is ChatControl owner)
            {
                owner.ApplyPresentation(control);
                return;
            }
        }
    }

    private static void ForEachControl(Control root, Action<Control> action)
    {
        // Pre-order traversal: the root first, then each child subtree recursively.
        action(root);
        foreach (Control child in root.Controls)
            ForEachControl(child, action);
    }

    private IReadOnlyList<ChatMessageAction> CreateMessageActions(IChatMessage message)
    {
        List<ChatMessageAction> actions =
        [
            new(ChatMessageActionKind.Copy, () => ClipboardText.SetText(message.Content.Content?.ToString() ?? string.Empty)),
            new(ChatMessageActionKind.CopyFormatted, () => ClipboardText.SetText(MessageFormatter?.Format(message.Content) ?? string.Empty)),
        ];
        // Revert is offered only on messages whose sender Equals the current Sender at creation
        // time.
        if (Equals(message.Sender, Sender))
            actions.Add(new(ChatMessageActionKind.Revert, () => Revert(message)));
        return actions;
    }

    private ChatNoticeControl CreateNoticeControl(IChatMessage message)
    {
        var severity = ((ChatNoticeMessageContent)message.Content).Notice.Severity;
        // Both severities use the same CreateError image; only its color differs.
        var image = ChatStatusImage.CreateError(new Size(16, 16), severity == ChatNoticeSeverity.Warning ? ChatIcons.WarningColor : ChatIcons.ErrorColor);
        var icon = new PictureBox { Image = image, Size = new Size(18, 18), SizeMode = PictureBoxSizeMode.CenterImage };
        icon.Disposed += (_, _) => image.Dispose();
        return new ChatNoticeControl(message, icon, DisplayTexts.Format, new AttachmentToolTip());
    }

    /// <summary>
    /// Cancels a running reply, removes the message and all after it, and puts its text and files
    /// back into the input.
    /// </summary>
    private void Revert(IChatMessage message)
    {
        // _awaitingApprovals is cleared so that a later decision on a removed call cannot start a
        // new reply.
        _cancellation?.Cancel();
        _awaitingApprovals = false;
        var index = _messages.IndexOf(message);
        // A message that is no longer in the list, such as one already reverted, does nothing.
        if (index < 0)
            return;

        // With 5 messages and the reverted one at index 2, the entries at indexes 2, 3 and 4 are
        // removed, 3 in all.
        List<IChatMessage> removed = _messages.GetRange(index, _messages.Count - index);
        _messages.RemoveRange(index, removed.Count);
        foreach (var item in removed)
            MessageHistoryControl.RemoveMessageControl(item);

        if (InputControl is IChatInputDraftEditorControl draft)
        {
            var files = message.Content as FileAttachmentMessageContent;
            // A user entry gives back its text and files; any other content gives back only its
            // text, with no files.
            draft.SetDraft(files?.Text ?? message.Content.Content?.ToString() ?? string.Empty, files?.Attachments ?? []);
        }

        ConversationReverted?.Invoke(this, new ConversationRevertedEventArgs(message, removed));
    }

    private void InputControl_MessageSending(object? sender, MessageSendingEventArgs e)
    {
        // Every send becomes a FileAttachmentMessageContent, even one with no files, so it is sent
        // as User text.
        AddMessage(Sender, new FileAttachmentMessageContent(e.Text, e.Attachments));
        (InputControl as IChatInputDraftControl)?.ClearDraft();
        // Not awaited; errors raised while streaming are caught inside RequestReplyAsync.
        _ = RequestReplyAsync();
    }

    /// <summary>
    /// Sends the conversation with a clone of ChatOptions and streams the reply into the history
    /// on this control's thread. A cancel ends quietly; any other error becomes a notice.
    /// </summary>
    private async Task RequestReplyAsync()
    {
        // Without a client the user's message stays in the history and no reply follows.
        if (ChatClient is not { } client)
            return;

        // Handlers edit a clone, so their changes apply to this request only and ChatOptions stays
        // as it was set.
        var options = new ChatOptionsRequestedEventArgs(ChatOptions?.Clone() ?? new ChatOptions());
        ChatOptionsRequested?.Invoke(this, options);
        var messages = CreateRequestMessages();
        using var cancellation = new CancellationTokenSource();
        // It is cleared in finally before the using disposes it.
        _cancellation = cancellation;
        InputControl.SetIsReceivingStream(true, allowCancellation: true);
        try
        {
            await foreach (var update in client.GetStreamingResponseAsync(messages, options.ChatOptions, cancellation.Token))
            {
                // This check also runs on every update, so a cancel stops processing even if the
                // client keeps yielding.
                cancellation.Token.ThrowIfCancellationRequested();
                foreach (var content in update.Contents)
                    AddReplyContent(content);
                _replyUpdate.Queue();
            }

            // The last queued refresh is flushed after the loop, so the final text shows.
            _replyUpdate.Flush();
        }
        catch (OperationCanceledException) when (cancellation.IsCancellationRequested)
        {
        }
        catch (Exception ex)
        {
            // Any failure other than this request's own cancel becomes a GeneralError notice; a
            // NoticeRaised handler that sets Handled keeps it out of the history.
            var notice = new ChatNotice(ChatNoticeCode.GeneralError, Exception: ex);
            if (!RaiseNotice(notice))
                AddMessage(AssistantSender, new ChatNoticeMessageContent(notice));
        }
        finally
        {
            // The open segment is ended after success, error or cancel, so it stops showing as
            // still receiving.
            EndSegment();
            _cancellation = null;
            InputControl.SetIsReceivingStream(false, allowCancellation: false);
        }

        // This runs after _cancellation is cleared, which ContinueAfterApprovals needs, so
        // decisions made during the stream take effect here.
        ContinueAfterApprovals();
    }

    /// <summary>
    /// The user's text comes with the kept conversions of their files; a tool call goes with its
    /// result, or else with its approval request and the user's decision; notices are not sent.
    /// </summary>
    private List<ChatMessage> CreateRequestMessages()
    {
        // The request is rebuilt from the full history each time, so reverts and decisions are
        // always included.
        List<ChatMessage> messages = [];
        foreach (var message in _messages)
        {
            switch (message.Content)
            {
                case FileAttachmentMessageContent user:
                    // Each file adds its cached converted contents, or its raw bytes as
                    // DataContent when no provider converted it.
                    messages.Add(new ChatMessage(ChatRole.User,
                    [
                        new TextContent(user.Text),
                        .. user.Attachments.SelectMany(file => _conversions.TryGetValue(file, out var result) ? result.Contents : [file.ToDataContent()]),
                    ]));
                    break;
                case AIMessageContent reply:
                    messages.Add(new ChatMessage(ChatRole.Assistant, [.. reply.Contents]));
                    break;
                // Case order matters: a call that has both a result and an approval request takes
                // this case, and is sent as the call followed by the tool's result.
                case FunctionCallMessageContent { Result: { } result } call:
                    messages.Add(new ChatMessage(ChatRole.Assistant, [call.FunctionCall]));
                    messages.Add(new ChatMessage(ChatRole.Tool, [result]));
                    break;
                case FunctionCallMessageContent { ApprovalRequest: { } request } call:
                    messages.Add(new ChatMessage(ChatRole.Assistant, [request]));
                    // A pending request is sent alone; an approved or rejected one adds the user's
                    // response from CreateResponse.
                    if (call.ApprovalState is ToolApprovalState.Approved or ToolApprovalState.Rejected)
                        messages.Add(new ChatMessage(ChatRole.User, [request.CreateResponse(call.ApprovalState == ToolApprovalState.Approved)]));
                    break;
                // Calls with neither a result nor a request, and all notices, are left out of the
                // request.
                case FunctionCallMessageContent or ChatNoticeMessageContent:
                    break;
                default:
                    // Other content goes as plain text, as User when its sender Equals Sender and
                    // as Assistant otherwise.
                    messages.Add(new ChatMessage(Equals(message.Sender, Sender) ? ChatRole.User : ChatRole.Assistant, message.Content.Content?.ToString()));
                    break;
            }
        }

        return messages;
    }

    private void AddReplyContent(AIContent content)
    {
        switch (content)
        {
            case FunctionCallContent call:
                // A call closes the open segment, so text that follows starts a new message below
                // the call.
                EndSegment();
                if (FindFunctionCall(call.CallId) is null)
                    AddFunctionCall(call);
                break;
            case FunctionResultContent result:
                // A result whose CallId matches no call is dropped.
                FindFunctionCall(result.CallId)?.Result = result;
                break;
            case ToolApprovalRequestContent { ToolCall: FunctionCallContent call } request:
                EndSegment();
                // The request may arrive with or without an earlier call entry for the same id.
                var message = FindFunctionCall(call.CallId) ?? AddFunctionCall(call);
                message.ApprovalRequest = request;
                // This is set before ApprovalState, so any handler run by that change sees it;
                // ContinueAfterApprovals still waits, because _cancellation is set during the
                // stream.
                _awaitingApprovals = true;
                message.ApprovalState = ToolApprovalState.Pending;
                ToolApprovalRequested?.Invoke(this, new ToolApprovalRequestedEventArgs(message));
                break;
            // Usage counts are not shown.
            case UsageContent:
                break;
            default:
                AppendToSegment(content);
                break;
        }
    }

    /// <summary>
    /// Reasoning and other content stream into segment messages, a new one whenever the kind
    /// changes; adjacent text is merged into one part.
    /// </summary>
    private void AppendToSegment(AIContent content)
    {
        var isReasoning = content is TextReasoningContent;
        // A segment starts when none is open or when the kind changes; reasoning followed by
        // answer text gives two messages.
        if (_segmentControl is null || _segmentContents[0] is TextReasoningContent != isReasoning)
        {
            EndSegment();
            _segmentContents = [content];
            _segmentControl = AddMessage(AssistantSender, new AIMessageContent(_segmentContents));
            _segmentControl.SetIsReceivingStream(true);
            return;
        }

        var last = _segmentContents[^1];
        // Streamed pieces "Hel" and "lo" become one TextContent "Hello" instead of two parts.
        if (last is TextContent text && content is TextContent more)
            _segmentContents[^1] = new TextContent(text.Text + more.Text);
        else if (last is TextReasoningContent reasoning && content is TextReasoningContent moreReasoning)
            _segmentContents[^1] = new TextReasoningContent(reasoning.Text + moreReasoning.Text);
        else
            _segmentContents.Add(content);
        ((ChatEntry)_segmentControl.Message).Content = new AIMessageContent(_segmentContents);
    }

    private void EndSegment()
    {
        if (_segmentControl is null)
            return;

        (_segmentControl as IChatMessageRefreshControl)?.RefreshMessageDisplay();
        _segmentControl.SetIsReceivingStream(false);
        _segmentControl = null;
    }

    /// <summary>
    /// With repeated ids, LastOrDefault picks the newest call.
    /// </summary>
    private FunctionCallMessageContent? FindFunctionCall(string callId)
        => _messages.Select(message => message.Content).OfType<FunctionCallMessageContent>().LastOrDefault(call => call.FunctionCall.CallId == callId);

    private FunctionCallMessageContent AddFunctionCall(FunctionCallContent call)
    {
        // The recognizer receives the call's name and its arguments, or null when there are none.
        var content = new FunctionCallMessageContent(call, SkillCallRecognizer.Recognize(call.Name, call.Arguments?.AsReadOnly()));
        content.PropertyChanged += (_, e) =>
        {
            // Only a change of ApprovalState moves the reply on; other property changes are
            // ignored.
            if (e.PropertyName != nameof(FunctionCallMessageContent.ApprovalState))
                return;
            // A change raised off the UI thread is marshalled with BeginInvoke once a handle
            // exists.
            if (IsHandleCreated && InvokeRequired)
                BeginInvoke(new Action(ContinueAfterApprovals));
            else
                ContinueAfterApprovals();
        };
        AddMessage(AssistantSender, content);
        return content;
    }

    /// <summary>
    /// Once no approval is pending, the next request carries the decisions, so the tools run or
    /// are refused and the reply goes on.
    /// </summary>
    private void ContinueAfterApprovals()
    {
        // All three must hold: an approval was requested, no reply is running, and no call
        // anywhere in the history is still Pending.
        if (!_awaitingApprovals || _cancellation is not null
            || _messages.Any(message => message.Content is FunctionCallMessageContent { ApprovalState: ToolApprovalState.Pending }))
            return;

        _awaitingApprovals = false;
        _ = RequestReplyAsync();
    }

    private bool RaiseNotice(ChatNotice notice)
    {
        var args = new ChatNoticeEventArgs(notice);
        NoticeRaised?.Invoke(this, args);
        // Handled is read after every handler has run; true means the host has shown the notice
        // itself.
        return args.Handled;
    }

    /// <summary>
    /// A notice about a file shows in the input, unless a NoticeRaised handler presented it.
    /// </summary>
    private void ShowAttachmentNotice(ChatNotice notice)
    {
        if (RaiseNotice(notice) || InputControl is not IChatAttachmentNoticeInput noticeInput)
            return;

        // The notice control is built for a new ChatEntry from Sender, which is never added to
        // _messages.
        var control = CreateNoticeControl(new ChatEntry(Sender, new ChatNoticeMessageContent(notice)));
        noticeInput.AddAttachmentNotice(control);
        ApplyPresentation(control);
        UpdateInputHeight();
    }

    /// <summary>
    /// The await on ConvertAsync resumes on the UI thread through the WinForms context, so
    /// _conversions and the input are only touched there.
    /// </summary>
    private async void InputControl_AttachmentPasteRequested(object? sender, AttachmentPasteRequestedEventArgs e)
    {
        List<ChatFileAttachment> files = [];
        // A file list takes precedence; a bitmap is tried only when there is none.
        if (e.Data.GetData(DataFormats.FileDrop) is string[] paths)
        {
            foreach (var path in paths)
            {
                try
                {
                    // A file that cannot be read is reported by name and skipped, and the other
                    // paths are still read.
                    files.Add(ChatFileAttachment.FromFile(path));
                }
                catch (IOException ex)
                {
                    ShowAttachmentNotice(new ChatNotice(ChatNoticeCode.AttachmentRejected, Path.GetFileName(path), Exception: ex));
                }
            }
        }
        else if (e.Data.GetData(DataFormats.Bitmap) is Image image)
        {
            using var stream = new MemoryStream();
            image.Save(stream, ImageFormat.Png);
            // A pasted bitmap is re-encoded as PNG and named after the local time.
            files.Add(new ChatFileAttachment($"image-{DateTime.Now:yyyyMMdd-HHmmss}.png", "image/png", stream.ToArray()));
        }

        List<ChatFileAttachment> accepted = [];
        foreach (var file in files)
        {
            (InputControl as IChatAttachmentNoticeInput)?.ClearAttachmentNotices(file.Name);
            if (!AllowAttachments)
            {
                ShowAttachmentNotice(new ChatNotice(ChatNoticeCode.AttachmentsDisabled, file.Name));
                continue;
            }

            // The check uses ">", so with the default 20,971,520 bytes a file of exactly that size
            // passes and one byte more is rejected.
            if (file.Data.Length > MaximumAttachmentSize)
            {
                ShowAttachmentNotice(new ChatNotice(ChatNoticeCode.AttachmentTooLarge, file.Name, MaximumAttachmentSize));
                continue;
            }

            try
            {
                // The first provider that can handle the file wins; a file that no provider takes
                // is still accepted and is sent raw.
                if (AttachmentContentProviders.FirstOrDefault(provider => provider.CanHandle(file.Name, file.MediaType)) is { } provider)
                {
                    var result = await provider.ConvertAsync(file);
                    _conversions[file] = result;
                    foreach (var notice in result.Notices)
                        ShowAttachmentNotice(notice);
                }

                // A file is accepted even when its conversion reported notices.
                accepted.Add(file);
            }
            catch (AttachmentContentException ex)
            {
                // The exception gets the file before its notice is shown.
                ex.Attachment = file;
                ShowAttachmentNotice(ex.Notice);
            }
            catch (IOException ex)
            {
                ShowAttachmentNotice(new ChatNotice(ChatNoticeCode.AttachmentRejected, file.Name, Exception: ex));
            }
        }

        // Accepted files are added in one batch, and only if at least one passed.
        if (accepted.Count > 0)
            (InputControl as IChatAttachmentInputControl)?.AddAttachments(accepted);
    }

    /// <summary>
    /// The input part grows and shrinks with the height its attachments and notices need.
    /// </summary>
    private void UpdateInputHeight()
    {
        var height = (InputControl as IChatAttachmentInputControl)?.AttachmentDisplayHeight ?? 0;
        // Only the change is applied: attachments going from 0 to 60 add 60, and removing them all
        // later subtracts 60.
        SplitContainerControl.SplitterPosition += height - _attachmentDisplayHeight;
        _attachmentDisplayHeight = height;
    }

    private void RefreshScrollButtons()
    {
        if (MessageHistoryControl is not ScrollableControl history)
            return;

        // AutoScrollPosition is negative while the view is scrolled down, so negating Y gives the
        // offset from the top.
        var offset = -history.AutoScrollPosition.Y;
        var panel = SplitContainerControl.HistoryPanel;
        // The buttons sit 6 px in from the right edge, left of the vertical scroll bar.
        var left = panel.ClientSize.Width - _scrollToTopButton.Width - SystemInformation.VerticalScrollBarWidth - 6;
        _scrollToTopButton.Location = new Point(left, 6);
        _scrollToBottomButton.Location = new Point(left, panel.ClientSize.Height - _scrollToBottomButton.Height - 6);
        _scrollToTopButton.Visible = offset > 0;
        // The down button shows while more than 2 px of content lies below the visible area.
        _scrollToBottomButton.Visible = offset + history.ClientSize.Height < history.DisplayRectangle.Height - 2;
    }

    private void ScrollHistory(bool toBottom)
    {
        if (MessageHistoryControl is ScrollableControl history)
            history.AutoScrollPosition = new Point(0, toBottom ? history.DisplayRectangle.Height : 0);
        _scrollButtonsUpdate.Queue();
    }
}
