/*
 * Converts clipboard text line endings to the platform newline, both when writing text and when
 * checking whether pasted text needs replacing.
 */
using System.Runtime.InteropServices;

namespace TinyChat;

internal static class ClipboardText
{
    internal static string Normalize(string text) =>
        text.ReplaceLineEndings();

    internal static void SetText(string text)
    {
        // Null or empty text is skipped, since Clipboard.SetText rejects it.
        if (!string.IsNullOrEmpty(text))
        {
            Clipboard.SetText(Normalize(text));
        }
    }

    // Returns null when the clipboard holds no text or its text is already normalized.
    internal static string GetTextToNormalize()
    {
        try
        {
            if (!Clipboard.ContainsText())
            {
                return null;
            }

            var text = Clipboard.GetText();
            var normalized = Normalize(text);
            return string.Equals(text, normalized, StringComparison.Ordinal) ? null : normalized;
        }
        catch (ExternalException)
        {
            return null;
        }
    }
}
