/*
 * Cuts long detail text to a character limit and a line limit and marks the cut with an ellipsis;
 * a limit of zero or less is not applied.
 */
namespace TinyChat;

internal static class DetailTextTruncation
{
    internal const int DEFAULT_MAXIMUM_LENGTH = 1500;
    internal const int DEFAULT_MAXIMUM_LINES = 15;
    private const string ELLIPSIS = "…";

    internal static bool TryTruncate(
        string text,
        int maximumLength,
        int maximumLines,
        out string shortened)
    {
        shortened = text;
        var end = text.Length;
        if (maximumLength > 0 && end > maximumLength)
        {
            end = maximumLength;
        }

        if (maximumLines > 0)
        {
            var lineCount = 1;
            for (var index = 0; index < end; index++)
            {
                if (text[index] != '\n')
                {
                    continue;
                }

                // Example: for a, newline, b, newline, c with a limit of two lines, the second
                // newline is at index 3, so end becomes 3 and the result is a, newline, b and the
                // ellipsis.
                if (lineCount == maximumLines)
                {
                    end = index;
                    break;
                }

                lineCount++;
            }
        }

        // Nothing is cut when the limits reach the end of the text or only whitespace would be
        // dropped; shortened then keeps the whole text.
        if (end >= text.Length || text.AsSpan(end).IsWhiteSpace())
        {
            return false;
        }

        // Stepping back off a high surrogate keeps a surrogate pair from being split.
        if (end > 0 && char.IsHighSurrogate(text[end - 1]))
        {
            end--;
        }

        shortened = text[..end].TrimEnd() + ELLIPSIS;
        return true;
    }
}
