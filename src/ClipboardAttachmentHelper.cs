/*
 * Reports whether clipboard or dropped data holds files or a bitmap, and returns the clipboard
 * data object only in that case.
 */
namespace TinyChat;

internal static class ClipboardAttachmentHelper
{
    public static bool ContainsAttachments(IDataObject data) =>
        data.GetDataPresent(DataFormats.FileDrop) ||
        data.GetDataPresent(DataFormats.Bitmap);

    public static IDataObject GetClipboardAttachmentData()
    {
        try
        {
            var data = Clipboard.GetDataObject();
            return data is not null && ContainsAttachments(data) ? data : null;
        }
        catch
        {
            // Any failure while reading the clipboard counts as no attachments.
            return null;
        }
    }
}
