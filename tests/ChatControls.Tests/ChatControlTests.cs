/*
 * Covers ChatControl behaviour that needs no model client: sending, reverting, notice messages,
 * sender headers, live display text overrides and message formatters. Each test builds a TestUi
 * and acts through AddMessage or through buttons found by accessible name. It then checks both the
 * Messages list and the controls shown in the history.
 */
using TinyChat.Messages.Formatting;

namespace TinyChat.Tests;

public class ChatControlTests
{
    [Fact]
    public void SendingTypedTextAddsTheMessageAndClearsTheInput()
    {
        using var ui = new TestUi();

        ui.Send("hello");

        var message = Assert.Single(ui.Chat.Messages);
        Assert.Equal(ui.Chat.Sender, message.Sender);
        // Plain typed text is still stored as FileAttachmentMessageContent.
        Assert.Equal("hello", Assert.IsType<FileAttachmentMessageContent>(message.Content).Text);
        Assert.Equal(string.Empty, ui.Editor.Text);
        Assert.Single(TestUi.Find<ChatMessageControl>((Control)ui.Chat.MessageHistoryControl));
    }

    [Fact]
    public void AnEmptySendAddsNothing()
    {
        using var ui = new TestUi();

        // Text of spaces only counts as empty.
        ui.Send("  ");

        Assert.Empty(ui.Chat.Messages);
    }

    [Fact]
    public void RevertRemovesTheLaterMessagesAndRestoresTheDraft()
    {
        using var ui = new TestUi();
        ui.Send("first");
        var file = new ChatFileAttachment("a.txt", "text/plain", new byte[] { 65 });
        // This second user message carries a file so the revert can be shown to bring it back.
        ui.Chat.AddMessage(ui.Chat.Sender, new FileAttachmentMessageContent("second", [file]));
        ui.Chat.AddMessage(ui.Chat.AssistantSender, new FileAttachmentMessageContent("answer", []));
        ConversationRevertedEventArgs? reverted = null;
        ui.Chat.ConversationReverted += (_, e) => reverted = e;

        // ElementAt(1) is the "second" message; reverting it removes it and every later message,
        // leaving only "first".
        var second = TestUi.Find<ChatMessageControl>((Control)ui.Chat.MessageHistoryControl).ElementAt(1);
        TestUi.Find<Button>(second).Single(button => button.AccessibleName == "Revert").PerformClick();

        Assert.Equal("first", ((FileAttachmentMessageContent)Assert.Single(ui.Chat.Messages).Content).Text);
        Assert.NotNull(reverted);
        Assert.Equal(["second", "answer"], reverted!.RemovedMessages.Select(message => message.Content.Content));
        // The reverted message's text returns to the editor and its file to the pending list, and
        // Assert.Same checks it is the same attachment instance.
        Assert.Equal("second", ui.Editor.Text);
        Assert.Same(file, Assert.Single(((IChatAttachmentInputControl)ui.Chat.InputControl).PendingAttachments));
    }

    [Fact]
    public void ANoticeMessageShowsItsLocalizedTextAndOnlyNewSendersGetAHeader()
    {
        using var ui = new TestUi();
        // "{0}" is where a notice's file name goes, as the "{0} > {1}" override in
        // DisplayTextTests shows.
        ui.Chat.DisplayTexts.GeneralError = "Broken: {0}";

        ui.Chat.AddMessage(ui.Chat.AssistantSender, new FileAttachmentMessageContent("one", []));
        var notice = (Control)ui.Chat.AddMessage(ui.Chat.AssistantSender, new ChatNoticeMessageContent(new ChatNotice(ChatNoticeCode.GeneralError, Exception: new InvalidOperationException("disk full"))));
        ui.Chat.AddMessage(ui.Chat.Sender, new FileAttachmentMessageContent("two", []));

        Assert.IsType<ChatNoticeControl>(notice);
        // This notice has no file name, so "{0}" formats as empty, and the exception message
        // follows on a new line.
        Assert.Equal("Broken: " + Environment.NewLine + "disk full", TestUi.Find<Label>(notice).Single().Text);
        // Again without a file name, so the localized text starts with the space that would follow
        // the name.
        var unnamed = (Control)ui.Chat.AddMessage(ui.Chat.AssistantSender, new ChatNoticeMessageContent(new ChatNotice(ChatNoticeCode.AttachmentsDisabled)));
        Assert.Equal(" was not attached: attachments are turned off.", TestUi.Find<Label>(unnamed).Single().Text);
        // The first label of each ChatMessageControl is read as its header. The list has two
        // entries, so the notice controls are not among them. Both "one" and "two" show a header
        // because each starts a new sender.
        var headers = TestUi.Find<ChatMessageControl>((Control)ui.Chat.MessageHistoryControl)
            .Select(control => TestUi.Find<Label>(control).First().Visible).ToList();
        Assert.Equal([true, true], headers);
    }

    [Fact]
    public void ADisplayTextsOverrideReachesLiveControls()
    {
        using var ui = new TestUi();
        var file = new ChatFileAttachment("a.txt", "text/plain", new byte[] { 65 });
        var control = (Control)ui.Chat.AddMessage(ui.Chat.Sender, new FileAttachmentMessageContent("see", [file]));
        var card = TestUi.Find<AttachmentCard>(control).Single();
        Assert.Equal("Open attachment", TestUi.Find<FileAttachmentIconControl>(card).Single().AccessibleName);

        // Assigning the property alone, with no refresh call, is expected to change the icon
        // already shown.
        ui.Chat.DisplayTexts.OpenAttachment = "Öffnen";

        Assert.Equal("Öffnen", TestUi.Find<FileAttachmentIconControl>(card).Single().AccessibleName);
    }

    [Fact]
    public void AFormattersOutputIsShownAndOfferedByCopyFormatted()
    {
        using var ui = new TestUi();
        var control = (Control)ui.Chat.AddMessage(ui.Chat.AssistantSender, new FileAttachmentMessageContent("text", []));
        // Without a formatter there is no CopyFormatted button; setting one later adds it to a
        // message already on screen.
        Assert.DoesNotContain(TestUi.Find<Button>(control), button => button.AccessibleName == "CopyFormatted");

        ui.Chat.MessageFormatter = new UpperFormatter();

        Assert.Contains(TestUi.Find<Label>(control), label => label.Text == "TEXT");
        TestUi.Find<Button>(control).Single(button => button.AccessibleName == "CopyFormatted").PerformClick();
        Assert.Equal("TEXT", Clipboard.GetText());
    }

    private sealed class UpperFormatter : IMessageFormatter
    {
        /// <summary>
        /// The content's Content object is formatted through its string form, with null taken as
        /// empty.
        /// </summary>
        public string Format(IChatMessageContent content) => Format(content.Content?.ToString() ?? string.Empty);

        public string Format(string content) => content.ToUpperInvariant();
    }
}
