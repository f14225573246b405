/*
 * Runs whole request and reply cycles against TestChatClient, a scripted IChatClient, and checks
 * how streamed updates become messages and controls. The scripted streams yield before each
 * update, so tests wait with TestUi.WaitFor, which pumps the message loop until the condition
 * holds. ToolClient first answers with a function call, then, once the last message has the Tool
 * role, with text echoing the tool's result. Wrapped with UseFunctionInvocation, it lets the
 * function-invoking client run the tool between the two requests. Endless streams until cancelled,
 * and Throw fails as soon as it is enumerated.
 */
using System.Runtime.CompilerServices;
using Microsoft.Extensions.AI;

namespace TinyChat.Tests;

public class ChatReplyTests
{
    [Fact]
    public void ChunksOfTextBecomeOneReplyMessage()
    {
        using var ui = new TestUi();
        // Usage content carries no text, so the two chunks are expected to merge into one
        // TextContent "Hello".
        ui.Chat.ChatClient = TestChatClient.Of([new TextContent("Hel"), new TextContent("lo"), new UsageContent(new UsageDetails())]);

        ui.Send("hi");
        // Waiting for the arrow glyph to come back ensures the stream has ended, not only that the
        // reply message exists.
        TestUi.WaitFor(() => ui.Chat.Messages.Count == 2 && ui.SendButton.Text == "➤");

        var reply = Assert.IsType<AIMessageContent>(ui.Chat.Messages[1].Content);
        Assert.Equal("Hello", Assert.IsType<TextContent>(Assert.Single(reply.Contents)).Text);
        Assert.Contains(TestUi.Find<Label>((Control)ui.Chat.MessageHistoryControl), label => label.Text == "Hello");
    }

    [Fact]
    public void TheRequestHoldsTheConvertedAttachmentsAndTheRequestedOptions()
    {
        using var ui = new TestUi();
        var client = TestChatClient.Of([new TextContent("ok")]);
        ui.Chat.ChatClient = client;
        ui.Chat.ChatOptions = new ChatOptions { Temperature = 1 };
        ui.Chat.ChatOptionsRequested += (_, e) => e.ChatOptions.ModelId = "chosen";
        var data = new DataObject();
        // GetTempFileName creates an empty file; adding ".txt" names a second file, which the text
        // provider then handles as text/plain.
        var path = Path.GetTempFileName() + ".txt";
        File.WriteAllText(path, "file text");
        data.SetData(DataFormats.FileDrop, new[] { path });
        ui.Paste(data);

        ui.Send("read this");
        // A notice added right after sending must stay out of the request, which the single
        // recorded message shows.
        ui.Chat.AddMessage(ui.Chat.AssistantSender, new ChatNoticeMessageContent(new ChatNotice(ChatNoticeCode.GeneralError)));
        TestUi.WaitFor(() => client.Requests.Count == 1);

        var (messages, options) = client.Requests[0];
        // The typed text and the converted attachment are two TextContents of one user message,
        // typed text first.
        Assert.Equal(["read this", $"--- BEGIN ATTACHED FILE: {Path.GetFileName(path)} (text/plain) ---\nfile text\n--- END ATTACHED FILE: {Path.GetFileName(path)} ---"],
            Assert.Single(messages).Contents.OfType<TextContent>().Select(content => content.Text));
        Assert.Equal("chosen", options!.ModelId);
        Assert.Equal(1, options.Temperature);
        // The handler's ModelId reached the request along with the configured temperature, but
        // ChatControl.ChatOptions itself kept no ModelId.
        Assert.Null(ui.Chat.ChatOptions.ModelId);
    }

    [Fact]
    public void ReasoningBecomesAReasoningMessage()
    {
        using var ui = new TestUi();
        ui.Chat.ChatClient = TestChatClient.Of([new TextReasoningContent("think"), new TextReasoningContent("ing"), new TextContent("done")]);

        ui.Send("hi");
        // Three messages: the user's, one merged reasoning message, and the text reply.
        TestUi.WaitFor(() => ui.Chat.Messages.Count == 3);

        Assert.Equal("thinking", ((TextReasoningContent)((AIMessageContent)ui.Chat.Messages[1].Content).Contents.Single()).Text);
        var reasoning = TestUi.Find<ReasoningMessageControl>((Control)ui.Chat.MessageHistoryControl).Single();
        Assert.Contains(TestUi.Find<LinkLabel>(reasoning), link => link.Text == "Reasoning");
        Assert.Equal("done", ((AIMessageContent)ui.Chat.Messages[2].Content).Text);
    }

    [Fact]
    public void AToolCallShowsItsSkillTitleAndSucceedsAfterItsResult()
    {
        using var ui = new TestUi();
        var client = ToolClient("load_skill", new Dictionary<string, object?> { ["skillName"] = "search" });
        // UseFunctionInvocation makes the pipeline call load_skill itself and send its result
        // back, so the client is asked twice.
        ui.Chat.ChatClient = client.AsBuilder().UseFunctionInvocation().Build();
        ui.Chat.ChatOptions = new ChatOptions { Tools = [AIFunctionFactory.Create((string skillName) => "loaded " + skillName, "load_skill")] };

        ui.Send("load it");
        TestUi.WaitFor(() => ui.Chat.Messages.LastOrDefault()?.Content is AIMessageContent);

        var call = Assert.IsType<FunctionCallMessageContent>(ui.Chat.Messages[1].Content);
        Assert.Equal(new SkillCallInfo(SkillCallKind.Load, "search"), call.Skill);
        var header = TestUi.Find<FunctionCallMessageControl>((Control)ui.Chat.MessageHistoryControl).Single();
        // The header shows the skill icon, the skillName argument "search", and the approve glyph
        // once the result has arrived.
        Assert.Contains(TestUi.Find<LinkLabel>(header), link => link.Text == ChatIcons.Skill + " search " + FunctionCallDisplay.APPROVE_GLYPH);
        // The reply echoes the tool's return value, so it went back to the model in the second
        // request.
        Assert.Equal("result: loaded search", ((AIMessageContent)ui.Chat.Messages[2].Content).Text);
    }

    [Theory]
    [InlineData(true, "result: sent", FunctionCallDisplay.APPROVE_GLYPH)]
    [InlineData(false, "result: Tool call invocation rejected.", FunctionCallDisplay.REJECT_GLYPH)]
    public void AnApprovalRequiredToolWaitsForTheUsersDecision(bool approve, string reply, string glyph)
    {
        using var ui = new TestUi();
        var client = ToolClient("send", []);
        ui.Chat.ChatClient = client.AsBuilder().UseFunctionInvocation().Build();
        ui.Chat.ChatOptions = new ChatOptions { Tools = [new ApprovalRequiredAIFunction(AIFunctionFactory.Create(() => "sent", "send"))] };
        FunctionCallMessageContent? requested = null;
        ui.Chat.ToolApprovalRequested += (_, e) => requested = e.Content;

        ui.Send("send it");
        // When approval is requested only one request has gone out, so the tool has not run yet.
        TestUi.WaitFor(() => requested is not null);
        // Pump gives the message loop a few more passes before the state and the controls are
        // checked.
        TestUi.Pump();
        Assert.Equal(ToolApprovalState.Pending, requested!.ApprovalState);
        Assert.Single(client.Requests);
        var control = TestUi.Find<FunctionCallMessageControl>((Control)ui.Chat.MessageHistoryControl).Single();

        // The approve and reject buttons are told apart only by their glyph text.
        TestUi.Find<Button>(control).Single(button => button.Text == (approve ? FunctionCallDisplay.APPROVE_GLYPH : FunctionCallDisplay.REJECT_GLYPH)).PerformClick();
        TestUi.WaitFor(() => ui.Chat.Messages.LastOrDefault()?.Content is AIMessageContent);

        // A rejection still continues the conversation: the model gets the rejection text as the
        // tool's result.
        Assert.Equal(reply, ((AIMessageContent)ui.Chat.Messages[^1].Content).Text);
        Assert.EndsWith(glyph, TestUi.Find<LinkLabel>(control).First().Text);
    }

    [Fact]
    public void StoppingEndsTheReplyAndEnablesSendingAgain()
    {
        using var ui = new TestUi();
        ui.Chat.ChatClient = new TestChatClient(Endless);
        var button = ui.SendButton;

        ui.Send("go");
        TestUi.WaitFor(() => ui.Chat.Messages.Count == 2);
        // While a reply streams, the send button shows a stop glyph, and clicking it cancels the
        // reply.
        Assert.Equal("■", button.Text);
        button.PerformClick();
        TestUi.WaitFor(() => button.Text == "➤");

        Assert.Equal(2, ui.Chat.Messages.Count);
        ui.Send("again");
        // The new user message appears at once, so sending works again after the stop.
        Assert.Equal(3, ui.Chat.Messages.Count);
    }

    [Fact]
    public void AThrowingClientAddsAGeneralErrorNoticeUnlessHandled()
    {
        using var ui = new TestUi();
        // Throw is an async iterator, so the exception surfaces when the control enumerates the
        // stream, not when the client is called.
        ui.Chat.ChatClient = new TestChatClient((_, _) => Throw());

        ui.Send("one");
        TestUi.WaitFor(() => ui.Chat.Messages.Count == 2);
        var notice = Assert.IsType<ChatNoticeMessageContent>(ui.Chat.Messages[1].Content).Notice;
        Assert.Equal(ChatNoticeCode.GeneralError, notice.Code);
        Assert.Equal("model down", notice.Exception?.Message);

        var raised = 0;
        // Once the notice is handled, the second failure adds no notice message, leaving three
        // messages.
        ui.Chat.NoticeRaised += (_, e) =>
        {
            raised++;
            e.Handled = true;
        };
        ui.Send("two");
        TestUi.WaitFor(() => raised == 1);
        Assert.Equal(3, ui.Chat.Messages.Count);
    }

    [Fact]
    public void ALongResultIsCutAndOffersTheFullText()
    {
        using var ui = new TestUi();
        // The result is 30 characters, against the limit of 10 set below.
        var content = new FunctionCallMessageContent(new FunctionCallContent("1", "dump"), null) { Result = new FunctionResultContent("1", new string('x', 30)) };
        var control = (FunctionCallMessageControl)ui.Chat.AddMessage(ui.Chat.AssistantSender, content);
        // The limit changes after the control was created, so the detail text already shown is
        // expected to be cut again.
        control.MaximumDetailTextLength = 10;
        var details = TestUi.Find<DetailTextPanel>(control).ToList();
        // A WinForms child reports Visible as false while its parent is hidden, so the section is
        // shown before the links are checked.
        details[0].Parent!.Visible = true;

        // The first detail panel needs no cut, so no link is visible; the second holds the result
        // cut to 10 characters plus an ellipsis.
        Assert.DoesNotContain(TestUi.Find<LinkLabel>(details[0]), link => link.Visible);
        Assert.Contains(TestUi.Find<Label>(details[1]), label => label.Text == "xxxxxxxxxx…");
        Assert.Equal("Show full text", TestUi.Find<LinkLabel>(details[1]).Single(link => link.Visible).Text);
    }

    private static TestChatClient ToolClient(string name, Dictionary<string, object?> arguments)
        => new((messages, _) => messages[^1].Role == ChatRole.Tool
            ? Reply(new TextContent("result: " + ((FunctionResultContent)messages[^1].Contents[0]).Result))
            : Reply(new FunctionCallContent("call-1", name, arguments)));

    private static async IAsyncEnumerable<ChatResponseUpdate> Reply(AIContent content)
    {
        // Yielding first makes the update arrive asynchronously, as from a real stream.
        await Task.Yield();
        yield return new ChatResponseUpdate(ChatRole.Assistant, [content]);
    }

    private static async IAsyncEnumerable<ChatResponseUpdate> Endless(IReadOnlyList<ChatMessage> messages, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        while (true)
        {
            // Passing the token to Delay makes a stop end the loop by throwing.
            await Task.Delay(10, cancellationToken);
            yield return new ChatResponseUpdate(ChatRole.Assistant, "more ");
        }
    }

    private static async IAsyncEnumerable<ChatResponseUpdate> Throw()
    {
        await Task.Yield();
        throw new InvalidOperationException("model down");
#pragma warning disable CS0162
        yield break;
#pragma warning restore CS0162
    }
}
