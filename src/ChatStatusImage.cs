/*
 * Draws an error badge: a filled circle with a cross cut out of it, in the given color, on a
 * transparent bitmap that the caller owns and must dispose.
 */
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace TinyChat;

internal static class ChatStatusImage
{
    internal static Bitmap CreateError(Size size, Color color)
    {
        var image = new Bitmap(size.Width, size.Height, PixelFormat.Format32bppPArgb);
        using (var graphics = Graphics.FromImage(image))
        {
            graphics.Clear(Color.Transparent);
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            // Shapes are laid out on a 16-unit grid; for a 32 by 32 size the scale is 2, so the
            // ellipse spans pixels 2 to 30.
            graphics.ScaleTransform(size.Width / 16f, size.Height / 16f);

            using var path = new GraphicsPath();
            path.AddEllipse(1, 1, 14, 14);
            path.AddPolygon(
            [
                new Point(5, 4),
                new Point(8, 7),
                new Point(11, 4),
                new Point(12, 5),
                new Point(9, 8),
                new Point(12, 11),
                new Point(11, 12),
                new Point(8, 9),
                new Point(5, 12),
                new Point(4, 11),
                new Point(7, 8),
                new Point(4, 5),
            ]);
            using var brush = new SolidBrush(color);
            // The path's default alternate fill mode leaves the cross, which lies inside the
            // ellipse, unfilled.
            graphics.FillPath(brush, path);
        }

        return image;
    }
}
