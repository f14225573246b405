/*
 * Hosts a ChatControl on a real, shown form and fakes the model client, so tests drive the UI as a
 * user and a host would. TestUi sets a WinForms synchronization context, pumps the message queue,
 * and finds controls by type anywhere in the tree. TestChatClient records each request and answers
 * it with a scripted stream. The assembly attribute makes tests run one at a time, since they
 * share the thread's synchronization context, the clipboard and static fields.
 */
using Microsoft.Extensions.AI;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TinyChat.Tests;

/// <summary>
/// Shows a ChatControl on a form of the test's thread and pumps its messages, as a host would.
/// </summary>
internal sealed class TestUi : IDisposable
{
    private readonly Form _form = new() { ClientSize = new Size(500, 400), ShowInTaskbar = false };

    internal TestUi(ChatControl? chat = null)
    {
        // With this context, awaits in the control resume on the message loop, which is why Pump
        // and WaitFor call DoEvents.
        SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
        Chat = chat ?? new ChatControl();
        Chat.Dock = DockStyle.Fill;
        _form.Controls.Add(Chat);
        // Showing the form creates the window handles and runs layout before any test acts.
        _form.Show();
        Pump();
    }

    internal ChatControl Chat { get; }

    internal TextBox Editor => Find<TextBox>(Chat).Single();

    /// <summary>
    /// The send button is the only right-docked button in the input.
    /// </summary>
    internal Button SendButton => Find<Button>((Control)Chat.InputControl).Single(button => button.Dock == DockStyle.Right);

    internal void Send(string text)
    {
        Editor.Text = text;
        SendButton.PerformClick();
        Pump();
    }

    /// <summary>
    /// Raises the input's paste request with data built by the test, not the desktop clipboard.
    /// </summary>
    internal void Paste(IDataObject data)
    {
        // A field-like event keeps its delegate in a private field of the same name. Reading that
        // field lets the test call the handlers itself, and the null-forgiving operators make a
        // missing field or handler fail the test.
        var paste = typeof(ChatInputControl).GetField("AttachmentPasteRequested", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)!;
        ((EventHandler<AttachmentPasteRequestedEventArgs>)paste.GetValue(Chat.InputControl)!).Invoke(Chat.InputControl, new AttachmentPasteRequestedEventArgs(data));
        Pump();
    }

    internal static void Pump()
    {
        // Several passes let work posted by earlier callbacks run as well.
        for (var i = 0; i < 5; i++)
            Application.DoEvents();
    }

    internal static void WaitFor(Func<bool> condition)
    {
        // After 10 seconds the assertion fails the test instead of letting it hang.
        var end = DateTime.UtcNow.AddSeconds(10);
        while (!condition())
        {
            Assert.True(DateTime.UtcNow < end, "timed out");
            Application.DoEvents();
            // The short sleep avoids a busy spin while background streams make progress.
            Thread.Sleep(5);
        }
    }

    /// <summary>
    /// Walks depth first, returning a match before its own descendants.
    /// </summary>
    internal static IEnumerable<T> Find<T>(Control root)
    {
        foreach (Control child in root.Controls)
        {
            if (child is T found)
                yield return found;
            foreach (var nested in Find<T>(child))
                yield return nested;
        }
    }

    public void Dispose() => _form.Dispose();
}

/// <summary>
/// The host's model client: each request is recorded and answered by the given reply.
/// </summary>
internal sealed class TestChatClient(Func<IReadOnlyList<ChatMessage>, CancellationToken, IAsyncEnumerable<ChatResponseUpdate>> reply) : IChatClient
{
    internal List<(IReadOnlyList<ChatMessage> Messages, ChatOptions? Options)> Requests { get; } = [];

    /// <summary>
    /// The reply is chosen by request count. GetStreamingResponseAsync records the request before
    /// calling the lambda, so the first request gets replies[0], and later ones are clamped to the
    /// last reply. With two replies and three requests, the indexes are 0, 1 and 1. The lambda
    /// reads client only when called, after construction.
    /// </summary>
    internal static TestChatClient Of(params AIContent[][] replies)
    {
        TestChatClient? client = null;
        client = new TestChatClient((_, _) => Yield(replies[Math.Min(client!.Requests.Count - 1, replies.Length - 1)]));
        return client;
    }

    private static async IAsyncEnumerable<ChatResponseUpdate> Yield(AIContent[] contents)
    {
        foreach (var content in contents)
        {
            await Task.Yield();
            yield return new ChatResponseUpdate(ChatRole.Assistant, [content]);
        }
    }

    public IAsyncEnumerable<ChatResponseUpdate> GetStreamingResponseAsync(IEnumerable<ChatMessage> messages, ChatOptions? options = null, CancellationToken cancellationToken = default)
    {
        // Copying the messages into a list keeps the recorded request from following later changes
        // to the conversation.
        Requests.Add(([.. messages], options));
        return reply(Requests[^1].Messages, cancellationToken);
    }

    public Task<ChatResponse> GetResponseAsync(IEnumerable<ChatMessage> messages, ChatOptions? options = null, CancellationToken cancellationToken = default)
        => GetStreamingResponseAsync(messages, options, cancellationToken).ToChatResponseAsync(cancellationToken);

    public object? GetService(Type serviceType, object? serviceKey = null) => null;

    public void Dispose()
    {
    }
}
