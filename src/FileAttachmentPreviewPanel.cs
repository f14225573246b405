/*
 * Builds a wrapping, auto-sizing row of preview controls for the attachments of one chat message.
 * One constructor takes ready-made file attachments. The other reads message content: each inline
 * DataContent becomes an AttachmentCard, http and https UriContent becomes a clickable image or
 * link, and a data URI is parsed into a card or, if parsing throws, an error icon. Those error
 * icons are kept in a list so ApplyPresentation can later replace their localized text. OnLayout
 * limits each card's width to the panel's own maximum width before the base layout runs.
 */
namespace TinyChat;

using System.Diagnostics;
using System.Drawing;
using System.Runtime.Versioning;
using System.Windows.Forms;

using Microsoft.Extensions.AI;

public class FileAttachmentPreviewPanel : FlowLayoutPanel, IChatPresentationControl
{
    /// <summary>
    /// Holds only the error icons made for unreadable data URIs, because they are the only previews
    /// whose text ApplyPresentation rewrites.
    /// </summary>
    private readonly List<Control> _unavailablePreviews = [];
    /// <summary>
    /// One tooltip shared by all previews in the panel. It is disposed together with the panel.
    /// </summary>
    private readonly IAttachmentToolTip _previewToolTip;

    /// <summary>
    /// Shared setup for both public constructors. Wrapping plus GrowAndShrink auto-sizing lets the
    /// previews flow into rows and lets the panel shrink to fit them.
    /// </summary>
    private FileAttachmentPreviewPanel()
    {
        _previewToolTip = this.CreateToolTip();

        this.AutoSize = true;
        this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        this.FlowDirection = FlowDirection.LeftToRight;
        this.Margin = Padding.Empty;
        this.Padding = new Padding(0, 4, 0, 0);
        this.WrapContents = true;
        this.Disposed += (_, _) => _previewToolTip.Dispose();
    }

    public FileAttachmentPreviewPanel(FileAttachmentMessageContent content)
        : this()
    {
        foreach (var attachment in content.Attachments)
        {
            this.Controls.Add(this.CreateAttachmentPreview(attachment));
        }
    }

    public FileAttachmentPreviewPanel(AIMessageContent content)
        : this()
    {
        foreach (var attachment in GetAttachments(content))
        {
            this.Controls.Add(this.CreateAttachmentPreview(attachment));
        }

        // URI items are added after all inline data cards, so links and images follow the cards
        // whatever their order in the message.
        foreach (var uriContent in content.Contents.OfType<UriContent>())
        {
            if (uriContent.Uri.Scheme is "https" or "http")
            {
                this.Controls.Add(CreateUriPreview(uriContent));
                continue;
            }

            // A scheme other than http, https or data gets no preview and no placeholder.
            if (uriContent.Uri.Scheme != "data")
                continue;

            try
            {
                // The data URI is wrapped in a one-item message so it is named and typed like
                // inline data; with no name it becomes "attachment-1" plus its extension. Parse
                // errors from a malformed URI are caught below and turned into an error icon.
                foreach (var attachment in GetAttachments(new AIMessageContent([new DataContent(uriContent.Uri.AbsoluteUri)])))
                {
                    this.Controls.Add(this.CreateAttachmentPreview(attachment));
                }
            }
            catch (ArgumentException)
            {
                this.Controls.Add(CreateUnavailablePreview());
            }
            catch (FormatException)
            {
                this.Controls.Add(CreateUnavailablePreview());
            }
        }
    }

    /// <summary>
    /// Text is taken from ChatLocalization at creation. ApplyPresentation may later replace it with
    /// the owner's display text.
    /// </summary>
    private Control CreateUnavailablePreview()
    {
        string previewUnavailable = ChatLocalization.GetString("PreviewUnavailable");

        var preview = this.CreateUnavailableIcon();
        preview.AccessibleName = previewUnavailable;
        _previewToolTip.Set(preview, string.Empty, previewUnavailable);
        _unavailablePreviews.Add(preview);

        return preview;
    }

    /// <summary>
    /// Centers a 16×16 error glyph in an 18×18 box. The glyph image is disposed along with the
    /// picture box.
    /// </summary>
    internal virtual Control CreateUnavailableIcon()
    {
        var image = ChatStatusImage.CreateError(new Size(16, 16), ChatIcons.ErrorColor);
        var picture = new PictureBox
        {
            Image = image,
            Size = new Size(18, 18),
            SizeMode = PictureBoxSizeMode.CenterImage
        };
        picture.Disposed += (_, _) => image.Dispose();

        return picture;
    }

    /// <summary>
    /// Only the unavailable placeholders are updated, each getting the owner's text as both
    /// accessible name and tooltip. Cards and URI previews stay as they are.
    /// </summary>
    public void ApplyPresentation(ChatControl owner)
    {
        foreach (var preview in _unavailablePreviews)
        {
            preview.AccessibleName = owner.DisplayTexts.PreviewUnavailable;
            _previewToolTip.Set(preview, string.Empty, preview.AccessibleName);
        }
    }

    internal virtual IAttachmentToolTip CreateToolTip() => new AttachmentToolTip();

    /// <summary>
    /// True for any DataContent or UriContent, including URIs with schemes the constructor skips,
    /// so the resulting panel can still end up with HasPreviews false.
    /// </summary>
    internal static bool HasAttachments(AIMessageContent content)
        => content.Contents.Any(item => item is DataContent or UriContent);

    private static Control CreateUriPreview(UriContent content)
    {
        Control preview;
        // Image media types get a 64×64 zoomed thumbnail; every other type shows the URI as a text
        // label.
        if (content.MediaType.StartsWith("image/", StringComparison.OrdinalIgnoreCase))
        {
            var picture = new PictureBox
            {
                Size = _previewSize,
                SizeMode = PictureBoxSizeMode.Zoom,
                BorderStyle = BorderStyle.FixedSingle
            };
            // The load is asynchronous. The image that arrives is disposed with the picture box; the
            // loading and error images are PictureBox's shared defaults and stay.
            picture.LoadAsync(content.Uri.AbsoluteUri);
            picture.Disposed += (_, _) =>
            {
                if (picture.Image != picture.InitialImage && picture.Image != picture.ErrorImage)
                    picture.Image?.Dispose();
            };
            preview = picture;
        }
        else
        {
            preview = new Label { AutoSize = true, Text = content.Uri.AbsoluteUri };
        }

        preview.AccessibleName = content.Uri.AbsoluteUri;
        preview.Cursor = Cursors.Hand;
        preview.Margin = new Padding(0, 0, 6, 0);
        // The click passes the absolute URI to the shell, which opens it with the system's default
        // handler.
        preview.Click += (_, _) =>
        {
            try
            {
                Process.Start(new ProcessStartInfo(content.Uri.AbsoluteUri) { UseShellExecute = true });
            }
            catch (System.ComponentModel.Win32Exception)
            {
                // Keep the conversation usable when no handler is registered.
            }
        };

        return preview;
    }

    /// <summary>
    /// Lazy iterator in which the index counts DataContent items only. Two unnamed PNGs become
    /// "attachment-1.png" and "attachment-2.png", and an unlisted media type gets ".bin". A name
    /// the content already has is used unchanged.
    /// </summary>
    internal static IEnumerable<ChatFileAttachment> GetAttachments(AIMessageContent content)
    {
        int index = 0;
        foreach (var dataContent in content.Contents.OfType<DataContent>())
        {
            index++;
            string extension = dataContent.MediaType switch
            {
                "image/png" => ".png",
                "image/jpeg" => ".jpg",
                "image/gif" => ".gif",
                "image/webp" => ".webp",
                "application/pdf" => ".pdf",
                _ => ".bin",
            };
            yield return new ChatFileAttachment(
                dataContent.Name ?? $"attachment-{index}{extension}",
                dataContent.MediaType,
                dataContent.Data);
        }
    }

    /// <summary>
    /// Error placeholders count as previews too.
    /// </summary>
    public bool HasPreviews => this.Controls.Count > 0;

    /// <summary>
    /// Example: a panel with maximum width 300, horizontal padding 0 and a card margin of 6 gives
    /// the card a maximum width of 294. The result is floored at 1. When the panel has no maximum
    /// width (0), the cards are unlimited, and a height of 0 leaves their height unbounded.
    /// </summary>
    protected override void OnLayout(LayoutEventArgs levent)
    {
        foreach (var preview in this.Controls.OfType<AttachmentCard>())
        {
            preview.MaximumSize = new Size(
                MaximumSize.Width > 0
                    ? Math.Max(1, MaximumSize.Width - Padding.Horizontal - preview.Margin.Horizontal)
                    : 0,
                0);
        }
        base.OnLayout(levent);
    }

    /// <summary>
    /// Overridable factory used for every attachment card, including those parsed from data URIs.
    /// </summary>
    protected virtual Control CreateAttachmentPreview(ChatFileAttachment attachment)
        => new AttachmentCard(attachment);

    /// <summary>
    /// Fixed thumbnail size for image URI previews.
    /// </summary>
    private static readonly Size _previewSize = new(64, 64);
}
