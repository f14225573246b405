/*
 * Defines the data types a chat UI passes around: action and event-argument types, display strings
 * that fall back to localized resources unless overridden, and an adapter that turns tool or model
 * results into AI content parts. ChatDisplayTexts reads each string from its own override map
 * first and otherwise from ChatLocalization's resource manager, raising Changed on every write.
 * AIMessageContent.FromResult recognizes content objects, serialized content JSON and URI
 * descriptions. FromDisplayResult tries that first, then accepts data URIs and typed content
 * blocks, and returns null when nothing matches.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;
using Microsoft.Extensions.AI;

namespace TinyChat;

/// <summary>
/// Pairs an action kind with the callback that runs it; Image is an optional picture for the
/// action.
/// </summary>
public sealed record ChatMessageAction(ChatMessageActionKind Kind, Action Execute)
{
    public System.Drawing.Image? Image { get; init; }
}

/// <summary>
/// ChatOptions has a setter, so a handler can replace the whole options object as well as change it
/// in place.
/// </summary>
public class ChatOptionsRequestedEventArgs(ChatOptions chatOptions) : EventArgs
{
    public ChatOptions ChatOptions { get; set; } = chatOptions;
}

public class ConversationRevertedEventArgs(IChatMessage message, IReadOnlyList<IChatMessage> removedMessages) : EventArgs
{
    public IChatMessage Message { get; } = message;
    public IReadOnlyList<IChatMessage> RemovedMessages { get; } = removedMessages;
}

public class ToolApprovalRequestedEventArgs(FunctionCallMessageContent content) : EventArgs
{
    public FunctionCallMessageContent Content { get; } = content;
}

/// <summary>
/// ExpandableObjectConverter lets a property grid expand this object, and ToString returning empty
/// keeps its collapsed row blank. Every property has the same shape: the getter goes through Get,
/// the setter through Set, and a ShouldSerialize/Reset pair that designer serialization finds by
/// name, so only overridden strings are persisted.
/// </summary>
[TypeConverter(typeof(ExpandableObjectConverter))]
public sealed class ChatDisplayTexts
{
    /// <summary>
    /// Keys are the property names, which also serve as resource keys and as ChatNotice code names
    /// for Format; a missing key means the localized resource is used.
    /// </summary>
    private readonly Dictionary<string, string> _overrides = [];

    /// <summary>
    /// Raised on every Set, including resets and writes of an unchanged value, because Set does no
    /// equality check.
    /// </summary>
    internal event EventHandler? Changed;

    [Localizable(true)]
    public string GeneralError
    {
        get => Get("GeneralError");
        set => Set("GeneralError", value);
    }

    /// <summary>
    /// True only while an override exists, so a value equal to the resource default is still
    /// persisted if it was set explicitly.
    /// </summary>
    private bool ShouldSerializeGeneralError() => _overrides.ContainsKey("GeneralError");

    /// <summary>
    /// Passing null removes the override, so the getter returns the localized resource again.
    /// </summary>
    private void ResetGeneralError() => Set("GeneralError", null);

    [Localizable(true)]
    public string BinaryAttachment
    {
        get => Get("BinaryAttachment");
        set => Set("BinaryAttachment", value);
    }

    private bool ShouldSerializeBinaryAttachment() => _overrides.ContainsKey("BinaryAttachment");

    private void ResetBinaryAttachment() => Set("BinaryAttachment", null);

    [Localizable(true)]
    public string AttachmentRejected
    {
        get => Get("AttachmentRejected");
        set => Set("AttachmentRejected", value);
    }

    private bool ShouldSerializeAttachmentRejected() => _overrides.ContainsKey("AttachmentRejected");

    private void ResetAttachmentRejected() => Set("AttachmentRejected", null);

    [Localizable(true)]
    public string AttachmentsDisabled
    {
        get => Get("AttachmentsDisabled");
        set => Set("AttachmentsDisabled", value);
    }

    private bool ShouldSerializeAttachmentsDisabled() => _overrides.ContainsKey("AttachmentsDisabled");

    private void ResetAttachmentsDisabled() => Set("AttachmentsDisabled", null);

    [Localizable(true)]
    public string AttachmentTooLarge
    {
        get => Get("AttachmentTooLarge");
        set => Set("AttachmentTooLarge", value);
    }

    private bool ShouldSerializeAttachmentTooLarge() => _overrides.ContainsKey("AttachmentTooLarge");

    private void ResetAttachmentTooLarge() => Set("AttachmentTooLarge", null);

    [Localizable(true)]
    public string NoExtractableText
    {
        get => Get("NoExtractableText");
        set => Set("NoExtractableText", value);
    }

    private bool ShouldSerializeNoExtractableText() => _overrides.ContainsKey("NoExtractableText");

    private void ResetNoExtractableText() => Set("NoExtractableText", null);

    [Localizable(true)]
    public string DocumentTruncated
    {
        get => Get("DocumentTruncated");
        set => Set("DocumentTruncated", value);
    }

    private bool ShouldSerializeDocumentTruncated() => _overrides.ContainsKey("DocumentTruncated");

    private void ResetDocumentTruncated() => Set("DocumentTruncated", null);

    [Localizable(true)]
    public string PreviewUnavailable
    {
        get => Get("PreviewUnavailable");
        set => Set("PreviewUnavailable", value);
    }

    private bool ShouldSerializePreviewUnavailable() => _overrides.ContainsKey("PreviewUnavailable");

    private void ResetPreviewUnavailable() => Set("PreviewUnavailable", null);

    [Localizable(true)]
    public string RemoveAttachment
    {
        get => Get("RemoveAttachment");
        set => Set("RemoveAttachment", value);
    }

    private bool ShouldSerializeRemoveAttachment() => _overrides.ContainsKey("RemoveAttachment");

    private void ResetRemoveAttachment() => Set("RemoveAttachment", null);

    [Localizable(true)]
    public string OpenAttachment
    {
        get => Get("OpenAttachment");
        set => Set("OpenAttachment", value);
    }

    private bool ShouldSerializeOpenAttachment() => _overrides.ContainsKey("OpenAttachment");

    private void ResetOpenAttachment() => Set("OpenAttachment", null);

    [Localizable(true)]
    public string ShowFullText
    {
        get => Get("ShowFullText");
        set => Set("ShowFullText", value);
    }

    private bool ShouldSerializeShowFullText() => _overrides.ContainsKey("ShowFullText");

    private void ResetShowFullText() => Set("ShowFullText", null);

    [Localizable(true)]
    public string Reasoning
    {
        get => Get("Reasoning");
        set => Set("Reasoning", value);
    }

    private bool ShouldSerializeReasoning() => _overrides.ContainsKey("Reasoning");

    private void ResetReasoning() => Set("Reasoning", null);

    [Localizable(true)]
    public string FunctionArguments
    {
        get => Get("FunctionArguments");
        set => Set("FunctionArguments", value);
    }

    private bool ShouldSerializeFunctionArguments() => _overrides.ContainsKey("FunctionArguments");

    private void ResetFunctionArguments() => Set("FunctionArguments", null);

    [Localizable(true)]
    public string FunctionResult
    {
        get => Get("FunctionResult");
        set => Set("FunctionResult", value);
    }

    private bool ShouldSerializeFunctionResult() => _overrides.ContainsKey("FunctionResult");

    private void ResetFunctionResult() => Set("FunctionResult", null);

    /// <summary>
    /// An override wins; otherwise the resource lookup applies, and that lookup returns the key
    /// itself when no resource exists.
    /// </summary>
    private string Get(string key)
        => _overrides.TryGetValue(key, out string? value) ? value : ChatLocalization.GetString(key);

    /// <summary>
    /// Only null clears an override; an empty string is stored and then displayed as empty text.
    /// </summary>
    private void Set(string key, string? value)
    {
        if (value is null)
            _overrides.Remove(key);
        else
            _overrides[key] = value;

        Changed?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// The template is chosen by the notice code's name, so a code named AttachmentTooLarge uses
    /// that override or resource. {0} receives the file name (empty if null) and {1} the limit (0
    /// if null). A template with an index above {1} makes string.Format throw FormatException.
    /// </summary>
    internal string Format(ChatNotice notice)
        => string.Format(System.Globalization.CultureInfo.CurrentCulture, Get(notice.Code.ToString()), notice.FileName ?? string.Empty, notice.Limit ?? 0);

    public override string ToString() => string.Empty;
}

public static class ChatLocalization
{
    private static readonly System.Resources.ResourceManager _resources = new("TinyChat.Localization.ChatStrings", typeof(ChatLocalization).Assembly);

    /// <summary>
    /// A null culture means CurrentUICulture. A missing resource returns the key name, so the UI
    /// shows the key instead of null.
    /// </summary>
    public static string GetString(string key, System.Globalization.CultureInfo? culture = null)
        => _resources.GetString(key, culture ?? System.Globalization.CultureInfo.CurrentUICulture) ?? key;

    /// <summary>
    /// Adds the base exception's message on a new line unless that message is blank or already
    /// appears in the explanation. For example, "Upload failed: timeout" with detail "timeout" is
    /// returned unchanged.
    /// </summary>
    internal static string IncludeException(string explanation, ChatNotice notice)
    {
        // Preserves the concrete error alongside the localized explanation.
        string? detail = notice.Exception?.GetBaseException().Message;
        return string.IsNullOrWhiteSpace(detail) || explanation.Contains(detail, StringComparison.Ordinal)
            ? explanation
            : explanation + Environment.NewLine + detail;
    }

    /// <summary>
    /// Same formatting as ChatDisplayTexts.Format but with no override lookup, so user-customized
    /// strings are ignored here. Lookup uses the UI culture, while number formatting uses
    /// CurrentCulture.
    /// </summary>
    public static string Format(ChatNotice notice)
        => string.Format(System.Globalization.CultureInfo.CurrentCulture, GetString(notice.Code.ToString()), notice.FileName ?? string.Empty, notice.Limit ?? 0);
}

public sealed class AIMessageContent(IEnumerable<AIContent> contents) : IChatMessageContent
{
    /// <summary>
    /// Web defaults make property names camel-case and case-insensitive when a "$type" object is
    /// deserialized into AIContent.
    /// </summary>
    private static readonly JsonSerializerOptions _jsonOptions = new(JsonSerializerDefaults.Web);

    /// <summary>
    /// The source sequence is enumerated once and copied, so later changes to it do not affect this
    /// message.
    /// </summary>
    public IReadOnlyList<AIContent> Contents { get; } = [.. contents];

    /// <summary>
    /// Only TextContent parts contribute; images, data or URIs add nothing, and a message with no
    /// text parts yields an empty string.
    /// </summary>
    public string Text => string.Join(Environment.NewLine, Contents.OfType<TextContent>().Select(content => content.Text));

    public object Content => Text;

    /// <summary>
    /// The contents are fixed at construction, so there is never a change to report and
    /// subscriptions are discarded.
    /// </summary>
    public event PropertyChangedEventHandler? PropertyChanged
    {
        add { }
        remove { }
    }

    public override string ToString() => Text;

    /// <summary>
    /// Checks in order: an existing instance, a ChatMessage, a single AIContent, a sequence of
    /// AIContent, then JSON text or a JsonElement. Anything else returns null.
    /// </summary>
    public static AIMessageContent? FromResult(object? result)
    {
        if (result is AIMessageContent content)
            return content;
        if (result is ChatMessage chatMessage)
            return new AIMessageContent(chatMessage.Contents);
        if (result is AIContent aiContent)
            return new AIMessageContent([aiContent]);
        if (result is IEnumerable<AIContent> contents)
            return new AIMessageContent(contents);

        // Only text that looks like a JSON object or array is parsed; plain prose returns null at
        // the end. The parsed root goes back through FromResult as a JsonElement.
        if (result is string raw && (raw.TrimStart().StartsWith('{') || raw.TrimStart().StartsWith('[')))
        {
            try
            {
                using JsonDocument document = JsonDocument.Parse(raw);
                return FromResult(document.RootElement);
            }
            catch (JsonException)
            {
                // Malformed JSON gives null instead of throwing, so callers can fall back to
                // showing the raw result.
                return null;
            }
        }

        if (result is JsonElement element)
        {
            try
            {
                if (element.ValueKind == JsonValueKind.Object)
                {
                    // A "contents" or "Contents" property, as in a serialized ChatMessage, is
                    // unwrapped and handled recursively.
                    if (element.TryGetProperty("contents", out JsonElement nested) || element.TryGetProperty("Contents", out nested))
                        return FromResult(nested);

                    // A "$type" discriminator marks a serialized AIContent, which becomes the only
                    // part.
                    if (element.TryGetProperty("$type", out _))
                        return new AIMessageContent([element.Deserialize<AIContent>(_jsonOptions)!]);

                    // Without "$type", an object with an absolute "uri" string becomes a single
                    // part. A data: URI becomes DataContent, which takes its media type from the
                    // URI itself. Any other scheme becomes UriContent with "mediaType", or
                    // application/octet-stream if that is absent.
                    if (element.TryGetProperty("uri", out JsonElement uriElement) && uriElement.ValueKind == JsonValueKind.String
                        && Uri.TryCreate(uriElement.GetString(), UriKind.Absolute, out Uri? uri))
                    {
                        string type = element.TryGetProperty("mediaType", out JsonElement mediaType) && mediaType.ValueKind == JsonValueKind.String ? mediaType.GetString() ?? "application/octet-stream" : "application/octet-stream";
                        AIContent part = uri.Scheme == "data" ? new DataContent(uri.AbsoluteUri) : new UriContent(uri, type);
                        // "name" is applied only to DataContent; UriContent parts keep no name.
                        if (part is DataContent binary && element.TryGetProperty("name", out JsonElement name) && name.ValueKind == JsonValueKind.String)
                            binary.Name = name.GetString();
                        return new AIMessageContent([part]);
                    }
                }
                // Every element must convert, and one failure makes the whole result null. An
                // empty array gives a non-null message with zero parts.
                if (element.ValueKind == JsonValueKind.Array)
                {
                    List<AIContent> parts = [];
                    foreach (JsonElement value in element.EnumerateArray())
                    {
                        AIMessageContent? part = FromResult(value);
                        if (part is null)
                            return null;
                        parts.AddRange(part.Contents);
                    }
                    return new AIMessageContent(parts);
                }
            }
            catch (Exception ex) when (ex is JsonException or NotSupportedException or ArgumentException or FormatException)
            {
                // Not a serialized ChatMessage, AIContent, or sequence thereof.
            }
        }

        // Reached by objects with none of the recognized properties, by JSON strings and numbers,
        // and by failed deserialization.
        return null;
    }

    /// <summary>
    /// Broader than FromResult, for results that are only displayed: if FromResult fails, it also
    /// accepts data URIs and typed content blocks.
    /// </summary>
    internal static AIMessageContent? FromDisplayResult(object? result)
    {
        if (FromResult(result) is { } languageModel)
            return languageModel;

        if (result is string raw)
        {
            string text = raw.Trim();
            // A binary data URI has no whitespace; reject tool prose that merely starts with the scheme name.
            if (text.StartsWith("data:", StringComparison.OrdinalIgnoreCase) && !text.Any(char.IsWhiteSpace))
            {
                try
                {
                    // The DataContent constructor parses the URI, and a malformed one throws; the
                    // exception is caught below and gives null.
                    return new AIMessageContent([new DataContent(text)]);
                }
                catch (Exception ex) when (ex is ArgumentException or FormatException)
                {
                    return null;
                }
            }

            // Text that is neither a data URI nor JSON stays unconverted, so the caller shows it
            // as plain text.
            if (!text.StartsWith('{') && !text.StartsWith('[')) return null;
            try
            {
                using JsonDocument document = JsonDocument.Parse(text);
                return FromContentBlocks(document.RootElement);
            }
            catch (JsonException) { return null; }
        }

        return result is JsonElement element ? FromContentBlocks(element) : null;
    }

    private static AIMessageContent? FromContentBlocks(JsonElement element)
    {
        // Picks the block list: an object's "content" array, a single object with "type", or a
        // bare array. Anything else stays as default, whose ValueKind is Undefined.
        JsonElement blocks = element.ValueKind switch
        {
            JsonValueKind.Object when element.TryGetProperty("content", out JsonElement content) && content.ValueKind == JsonValueKind.Array => content,
            JsonValueKind.Object when element.TryGetProperty("type", out _) => element,
            JsonValueKind.Array => element,
            _ => default
        };
        if (blocks.ValueKind == JsonValueKind.Undefined) return null;

        List<AIContent> parts = [];
        foreach (JsonElement block in blocks.ValueKind == JsonValueKind.Array ? (IEnumerable<JsonElement>)blocks.EnumerateArray() : new[] { blocks })
        {
            // One block that is not an object with a string "type" rejects the whole result.
            if (block.ValueKind != JsonValueKind.Object || !block.TryGetProperty("type", out JsonElement typeElement) || typeElement.ValueKind != JsonValueKind.String)
                return null;
            // Blocks of an unknown type, or missing required fields, are kept as their raw JSON
            // text so nothing is dropped.
            parts.Add(FromContentBlock(block, typeElement.GetString()) ?? new TextContent(block.GetRawText()));
        }
        // A result made only of text parts is accepted only when the input was an object with a
        // "content" property. For example, [{"type":"text","text":"hi"}] returns null and is shown
        // as its raw string, while {"content":[{"type":"text","text":"hi"}]} is converted.
        if (parts.Count == 0 || (!parts.Any(part => part is not TextContent)
            && (element.ValueKind != JsonValueKind.Object || !element.TryGetProperty("content", out _))))
            return null;
        return new AIMessageContent(parts);
    }

    /// <summary>
    /// Maps one typed block to a part: text, base64 image or audio, a link, or an embedded
    /// resource. Bad base64 or an invalid argument returns null, and the caller then keeps the raw
    /// block text.
    /// </summary>
    private static AIContent? FromContentBlock(JsonElement block, string? type)
    {
        try
        {
            return type switch
            {
                "text" => GetString(block, "text") is { } text ? new TextContent(text) : null,
                "image" or "audio" => GetString(block, "data") is { } data && GetString(block, "mimeType") is { } mimeType
                    ? new DataContent(Convert.FromBase64String(data), mimeType) : null,
                "resource_link" => GetString(block, "uri") is { } uriText && Uri.TryCreate(uriText, UriKind.Absolute, out Uri? uri)
                    ? new UriContent(uri, GetString(block, "mimeType") ?? "application/octet-stream") : null,
                "resource" when block.TryGetProperty("resource", out JsonElement resource) && resource.ValueKind == JsonValueKind.Object =>
                    GetString(resource, "text") is { } text ? new TextContent(text)
                    : GetString(resource, "blob") is { } encoded
                        ? new DataContent(Convert.FromBase64String(encoded), GetString(resource, "mimeType") ?? "application/octet-stream")
                        {
                            Name = GetString(resource, "uri") is { } uriText && Uri.TryCreate(uriText, UriKind.Absolute, out Uri? uri)
                                && Path.GetFileName(uri.LocalPath) is { } fileName && !string.IsNullOrWhiteSpace(fileName) ? fileName : null
                        } : null,
                _ => null
            };
        }
        catch (Exception ex) when (ex is FormatException or ArgumentException) { return null; }
    }

    /// <summary>
    /// Returns null both when the property is missing and when it holds a non-string value such as
    /// a number.
    /// </summary>
    private static string? GetString(JsonElement element, string propertyName)
        => element.TryGetProperty(propertyName, out JsonElement value) && value.ValueKind == JsonValueKind.String ? value.GetString() : null;
}
