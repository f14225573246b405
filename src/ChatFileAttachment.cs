using Microsoft.Extensions.AI;

namespace TinyChat;

/// <summary>
/// A file held in memory, queued in the input or shown in a message.
/// </summary>
public sealed class ChatFileAttachment(string name, string mediaType, ReadOnlyMemory<byte> data)
{
    public string Name { get; } = name;

    public string MediaType { get; } = mediaType;

    public ReadOnlyMemory<byte> Data { get; } = data;

    /// <summary>
    /// Any text/* type counts, and so do JSON and XML, which are text under an application type.
    /// </summary>
    public static bool IsTextMediaType(string? mediaType)
        => mediaType is not null
            && (mediaType.StartsWith("text/", StringComparison.OrdinalIgnoreCase)
                || string.Equals(mediaType, "application/json", StringComparison.OrdinalIgnoreCase)
                || string.Equals(mediaType, "application/xml", StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// The data content carries the file name, so the model sees what the user attached.
    /// </summary>
    public DataContent ToDataContent() => new(Data, MediaType) { Name = Name };

    /// <summary>
    /// Reads the whole file; the media type comes from the file name, octet-stream when unknown.
    /// </summary>
    public static ChatFileAttachment FromFile(string path)
        => new(Path.GetFileName(path), MimeTypes.GetMimeType(path), File.ReadAllBytes(path));
}
