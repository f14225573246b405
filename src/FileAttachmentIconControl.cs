/*
 * Paints a small outlined document icon with a folded top-right corner and one or two text lines,
 * centered in the client area. The control takes no focus, draws everything itself with double
 * buffering, and repaints whenever it is resized.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace TinyChat;

internal sealed class FileAttachmentIconControl : Control
{
    public FileAttachmentIconControl()
    {
        SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor, true);
        BackColor = Color.Transparent;
        TabStop = false;
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        base.OnPaint(e);

        // The icon size is kept within 8 to 16 by 10 to 20 pixels; a 30x30 client gives a 16x20
        // icon placed at left 7, top 5.
        int iconWidth = Math.Min(16, Math.Max(8, ClientSize.Width - 10));
        int iconHeight = Math.Min(20, Math.Max(10, ClientSize.Height - 8));
        int left = (ClientSize.Width - iconWidth) / 2;
        int top = (ClientSize.Height - iconHeight) / 2;
        int right = left + iconWidth - 1;
        int bottom = top + iconHeight - 1;
        // The fold is a third of the width, capped at 5, so a 16-wide icon gets 5.
        int foldSize = Math.Min(5, iconWidth / 3);

        e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
        using Pen pen = new(SystemColors.GrayText, 1.2F);
        e.Graphics.DrawLines(
            pen,
            [
                new Point(left, top),
                new Point(right - foldSize, top),
                new Point(right, top + foldSize),
                new Point(right, bottom),
                new Point(left, bottom),
                new Point(left, top)
            ]);

        e.Graphics.DrawLine(pen, right - foldSize, top, right - foldSize, top + foldSize);
        e.Graphics.DrawLine(pen, right - foldSize, top + foldSize, right, top + foldSize);

        int lineLeft = left + 3;
        int lineRight = right - 3;
        int lineY = top + foldSize + 4;
        e.Graphics.DrawLine(pen, lineLeft, lineY, lineRight, lineY);
        // The second text line is drawn only when it still sits above the bottom edge.
        if (lineY + 4 < bottom)
        {
            e.Graphics.DrawLine(pen, lineLeft, lineY + 4, lineRight, lineY + 4);
        }
    }
}
