using System.Diagnostics;

namespace TinyChat;

/// <summary>
/// One attachment as a thumbnail (image/*) or a file icon above its name; a click opens the file.
/// The input adds a remove button.
/// </summary>
internal sealed class AttachmentCard : FlowLayoutPanel, IChatPresentationControl
{
    private readonly ChatFileAttachment _attachment;
    private readonly Control _thumbnail;
    private readonly Label _name;
    private readonly Button? _removeButton;
    private readonly IAttachmentToolTip _toolTip = new AttachmentToolTip();
    /// <summary>
    /// This is the default width until ApplyPresentation copies AttachmentAppearance.CardWidth into
    /// it; OnLayout reads it.
    /// </summary>
    private int _cardWidth = 48;

    internal AttachmentCard(ChatFileAttachment attachment, Action<AttachmentCard>? remove = null)
    {
        _attachment = attachment;
        AutoSize = true;
        AutoSizeMode = AutoSizeMode.GrowAndShrink;
        FlowDirection = FlowDirection.TopDown;
        WrapContents = false;
        Margin = new Padding(3);

        // The prefix test ignores case, so "IMAGE/PNG" also gets a thumbnail.
        if (attachment.MediaType.StartsWith("image/", StringComparison.OrdinalIgnoreCase))
        {
            var image = FileAttachmentImageFactory.Create(attachment);
            var picture = new PictureBox { Image = image, Size = new Size(40, 40), SizeMode = PictureBoxSizeMode.Zoom };
            // Disposing a PictureBox does not dispose its Image, so the decoded image is released
            // together with the box.
            picture.Disposed += (_, _) => image.Dispose();
            _thumbnail = picture;
        }
        else
        {
            _thumbnail = new FileAttachmentIconControl { Size = new Size(40, 40) };
        }

        _thumbnail.Cursor = Cursors.Hand;
        _thumbnail.Click += (_, _) => Open();
        _name = new Label { AutoSize = true, UseMnemonic = false, Text = attachment.Name, Margin = Padding.Empty };
        _name.Click += (_, _) => Open();
        Controls.Add(_thumbnail);
        Controls.Add(_name);

        if (remove is not null)
        {
            _removeButton = new Button { Text = "✖", Size = new Size(24, 22), FlatStyle = FlatStyle.Flat };
            // The callback receives this card and decides how to take it out of the input.
            _removeButton.Click += (_, _) => remove(this);
            Controls.Add(_removeButton);
        }

        // Texts are set here so that names and tooltips exist before the card is placed under a
        // ChatControl.
        SetTexts(ChatLocalization.GetString("OpenAttachment"), ChatLocalization.GetString("RemoveAttachment"));
        Disposed += (_, _) => _toolTip.Dispose();
    }

    internal ChatFileAttachment Attachment => _attachment;

    public void ApplyPresentation(ChatControl owner)
    {
        var appearance = owner.AttachmentAppearance;
        _cardWidth = appearance.CardWidth;
        if (appearance.BackColor != Color.Empty)
            BackColor = appearance.BackColor;
        if (appearance.ForeColor != Color.Empty)
            ForeColor = appearance.ForeColor;
        SetTexts(owner.DisplayTexts.OpenAttachment, owner.DisplayTexts.RemoveAttachment);
        PerformLayout();
    }

    private void SetTexts(string open, string remove)
    {
        _thumbnail.AccessibleName = open;
        _toolTip.Set(_thumbnail, _attachment.Name, open);
        if (_removeButton is not null)
        {
            _removeButton.AccessibleName = remove;
            _toolTip.Set(_removeButton, _attachment.Name, remove);
        }
    }

    /// <summary>
    /// The card is CardWidth wide unless MaximumSize is narrower; the name wraps within it.
    /// </summary>
    protected override void OnLayout(LayoutEventArgs levent)
    {
        // Properties set earlier in the constructor can trigger layout before _name is assigned.
        if (_name is not null)
        {
            // With CardWidth 96 and MaximumSize.Width 80 the width is 80; a MaximumSize.Width of 0
            // means no limit, so the width is 96.
            var width = MaximumSize.Width > 0 ? Math.Min(_cardWidth, MaximumSize.Width) : _cardWidth;
            MinimumSize = new Size(width, 0);
            // Math.Max keeps the limit at 1 or more, because a MaximumSize width of 0 would mean
            // no wrapping at all.
            _name.MaximumSize = new Size(Math.Max(1, width - Padding.Horizontal), 0);
        }

        base.OnLayout(levent);
    }

    /// <summary>
    /// The file is written to a folder of its own under the temp path, then handed to the shell.
    /// </summary>
    private void Open()
    {
        // Each open uses a new GUID folder, so the file keeps its own name without clashing with
        // earlier opens.
        var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        var path = Path.Combine(folder, _attachment.Name);
        File.WriteAllBytes(path, _attachment.Data.ToArray());
        try
        {
            Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
        }
        catch (System.ComponentModel.Win32Exception)
        {
            // Keep the conversation usable when no handler is registered.
        }
    }
}
