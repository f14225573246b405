/*
 * Adds an AIMessageContent that mixes inline data with URIs and checks how the preview panel shows
 * each kind. It also checks that the display text of the panel's marker follows a later override.
 */
using Microsoft.Extensions.AI;

namespace TinyChat.Tests;

public class FileAttachmentPreviewPanelTests
{
    [Fact]
    public void ShowsFilesLinksAndAMarkerForAMalformedDataUri()
    {
        using var ui = new TestUi();
        var content = new AIMessageContent(
        [
            new DataContent(new byte[] { 1 }, "image/png"),
            new UriContent(new Uri("http://example.org/page"), "text/html"),
            new UriContent(new Uri("data:image/png;base64,%%%"), "image/png"),
            new UriContent(new Uri("ftp://example.org/file"), "text/plain"),
        ]);

        var panel = (Control)ui.Chat.AddMessage(ui.Chat.AssistantSender, content);
        var preview = TestUi.Find<FileAttachmentPreviewPanel>(panel).Single();

        // The DataContent has no name, so the card shows a generated name with an extension
        // matching image/png. It is the only card, so none of the URIs became a card.
        Assert.Equal("attachment-1.png", TestUi.Find<AttachmentCard>(preview).Single().Attachment.Name);
        // The http link is shown as a label with its full address.
        Assert.Contains(TestUi.Find<Label>(preview), label => label.Text == "http://example.org/page");
        // The malformed data URI gets a picture placed directly in the panel instead of a card.
        var marker = TestUi.Find<PictureBox>(preview).Single(picture => picture.Parent == preview);
        Assert.Equal("Preview unavailable", marker.AccessibleName);

        // Only the property changes here, and the marker already shown is expected to follow it.
        ui.Chat.DisplayTexts.PreviewUnavailable = "Keine Vorschau";

        Assert.Equal("Keine Vorschau", marker.AccessibleName);
    }
}
