// Stand-in for a language model service, which cannot be had here. It is no model: it computes
// each reply from the request. It thinks aloud about the user's last message, calls a tool that
// the message names (key=value words after the name become the arguments), or else streams the
// user's words back with the images they attached; after a tool result it reports that result.
using System.Runtime.CompilerServices;
using Microsoft.Extensions.AI;

namespace TinyChat.Stubs;

public sealed class StandInChatClient : IChatClient
{
    public async IAsyncEnumerable<ChatResponseUpdate> GetStreamingResponseAsync(
        IEnumerable<ChatMessage> messages,
        ChatOptions? options = null,
        [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        var conversation = messages.ToList();
        if (conversation.LastOrDefault() is { Role: var role } last && role == ChatRole.Tool)
        {
            foreach (var result in last.Contents.OfType<FunctionResultContent>())
            {
                var name = conversation.SelectMany(message => message.Contents).OfType<FunctionCallContent>()
                    .LastOrDefault(call => call.CallId == result.CallId)?.Name ?? "The tool";
                yield return new ChatResponseUpdate(ChatRole.Assistant, $"{name} answered: {result.Result}");
            }

            yield break;
        }

        var user = conversation.LastOrDefault(message => message.Role == ChatRole.User);
        var text = user?.Contents.OfType<TextContent>().FirstOrDefault()?.Text ?? string.Empty;
        var words = text.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries);
        var attachments = (user?.Contents.Count ?? 1) - 1;
        yield return new ChatResponseUpdate(ChatRole.Assistant, [new TextReasoningContent($"The message has {words.Length} words and {attachments} attachments. ")]);
        await Task.Delay(200, cancellationToken);

        var toolIndex = Array.FindIndex(words, word => options?.Tools?.Any(tool => tool.Name == word) == true);
        if (toolIndex >= 0)
        {
            yield return new ChatResponseUpdate(ChatRole.Assistant, [new TextReasoningContent($"It names the tool {words[toolIndex]}.")]);
            var arguments = words.Skip(toolIndex + 1).Select(word => word.Split(['='], 2)).Where(pair => pair.Length == 2)
                .ToDictionary(pair => pair[0], pair => ParseValue(pair[1]));
            yield return new ChatResponseUpdate(ChatRole.Assistant, [new FunctionCallContent(Guid.NewGuid().ToString("N"), words[toolIndex], arguments)]);
            yield break;
        }

        foreach (var word in words)
        {
            await Task.Delay(80, cancellationToken);
            yield return new ChatResponseUpdate(ChatRole.Assistant, word + " ");
        }

        var images = user?.Contents.OfType<DataContent>().Where(data => data.HasTopLevelMediaType("image")).ToList() ?? [];
        if (images.Count > 0)
            yield return new ChatResponseUpdate(ChatRole.Assistant, [.. images]);
    }

    public Task<ChatResponse> GetResponseAsync(IEnumerable<ChatMessage> messages, ChatOptions? options = null, CancellationToken cancellationToken = default)
        => GetStreamingResponseAsync(messages, options, cancellationToken).ToChatResponseAsync(cancellationToken);

    public object? GetService(Type serviceType, object? serviceKey = null) => null;

    public void Dispose()
    {
    }

    /// <summary>
    /// Numbers are passed as numbers, so tools with numeric parameters can take them.
    /// </summary>
    private static object? ParseValue(string value)
        => double.TryParse(value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var number) ? number : value;
}
