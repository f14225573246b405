/*
 * Decodes an attachment's bytes into an image, falling back to the application icon when the bytes
 * are not a readable image.
 */
namespace TinyChat;

internal static class FileAttachmentImageFactory
{
    public static Image Create(ChatFileAttachment attachment)
    {
        try
        {
            using var stream = new MemoryStream(attachment.Data.ToArray());
            using var image = Image.FromStream(stream);
            // The copy lets the stream be disposed, since GDI+ needs an image's source stream kept
            // open.
            return new Bitmap(image);
        }
        catch (ArgumentException)
        {
            return SystemIcons.Application.ToBitmap();
        }
        catch (OutOfMemoryException)
        {
            return SystemIcons.Application.ToBitmap();
        }
    }
}
