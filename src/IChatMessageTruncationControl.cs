/*
 * Contract exposing limits on the length and line count of detail text.
 */
namespace TinyChat;

public interface IChatMessageTruncationControl
{
    int MaximumDetailTextLength { get; set; }
    int MaximumDetailTextLines { get; set; }
}
