/*
 * Drives pasting through the chat input with real temporary files. It checks which files end up
 * pending, which cards appear and which notices are shown. Each test instance creates its own temp
 * folder in a field initializer and deletes it in Dispose. File writes into that folder and
 * returns the path, and Files wraps paths in a FileDrop DataObject for TestUi.Paste. Notices are
 * read back through the AccessibleName of each ChatNoticeControl under the input.
 */
namespace TinyChat.Tests;

public class AttachmentPasteTests : IDisposable
{
    /// <summary>
    /// The "N" format gives a 32-digit hex name without dashes, one folder per test instance.
    /// </summary>
    private readonly string _folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;

    public void Dispose() => Directory.Delete(_folder, recursive: true);

    [Fact]
    public void PastingATextFileAndABitmapGivesTwoPendingCards()
    {
        using var ui = new TestUi();
        var input = (IChatAttachmentInputControl)ui.Chat.InputControl;
        // The splitter position is taken before pasting so the last assertion can show it grew by
        // exactly the attachment strip height.
        var inputHeight = ui.Chat.SplitContainerControl.SplitterPosition;

        ui.Paste(Files(File("notes.txt", "some notes")));
        using var bitmap = new Bitmap(4, 4);
        var bitmapData = new DataObject();
        bitmapData.SetData(DataFormats.Bitmap, bitmap);
        // The bitmap goes in a separate data object and is expected to arrive as an image/png
        // pending attachment.
        ui.Paste(bitmapData);

        Assert.Equal(["text/plain", "image/png"], input.PendingAttachments.Select(file => file.MediaType));
        Assert.Equal(2, TestUi.Find<AttachmentCard>((Control)input).Count());
        Assert.Equal(inputHeight + input.AttachmentDisplayHeight, ui.Chat.SplitContainerControl.SplitterPosition);
    }

    [Fact]
    public void RejectedFilesGiveTheirNoticesInTheInput()
    {
        using var ui = new TestUi();
        // With a 5-byte limit, "too large" (9 bytes) rejects big.txt. data.bin (2 bytes) passes
        // the size check but falls to the binary provider, and bad.doc (1 byte) reaches the
        // failing provider.
        ui.Chat.MaximumAttachmentSize = 5;
        // Inserting at index 0 puts FailingProvider ahead of the default providers, so it is asked
        // first for bad.doc.
        ui.Chat.AttachmentContentProviders.Insert(0, new FailingProvider());

        ui.Paste(Files(File("big.txt", "too large"), File("data.bin", "\0\u0001"), File("bad.doc", "x")));
        // Attachments are turned off only after the first paste, so the disabled notice can come
        // only from off.txt.
        ui.Chat.AllowAttachments = false;
        ui.Paste(Files(File("off.txt", "x")));

        var notices = NoticeTexts(ui);
        Assert.Contains("big.txt is larger than the limit of 5 bytes.", notices);
        Assert.Contains("data.bin is sent as a binary file; the model may not be able to read it.", notices);
        Assert.Contains("bad.doc holds no text that could be extracted.", notices);
        Assert.Contains("off.txt was not attached: attachments are turned off.", notices);
        // Only data.bin stays pending: its binary warning still attaches the file, while the other
        // three are refused.
        Assert.Equal(["data.bin"], ((IChatAttachmentInputControl)ui.Chat.InputControl).PendingAttachments.Select(file => file.Name));
        Assert.Equal("bad.doc", FailingProvider.Thrown!.Attachment!.Name);
    }

    [Fact]
    public void AHandledNoticeIsNotShown()
    {
        using var ui = new TestUi();
        ui.Chat.AllowAttachments = false;
        ChatNotice? raised = null;
        // Setting Handled in the handler is expected to keep the notice out of the input.
        ui.Chat.NoticeRaised += (_, e) => (raised, e.Handled) = (e.Notice, true);

        ui.Paste(Files(File("off.txt", "x")));

        Assert.Equal(ChatNoticeCode.AttachmentsDisabled, raised?.Code);
        Assert.Empty(NoticeTexts(ui));
    }

    [Fact]
    public void RemovingACardDropsItAndItsNotices()
    {
        using var ui = new TestUi();
        var input = (IChatAttachmentInputControl)ui.Chat.InputControl;
        ui.Paste(Files(File("data.bin", "\0\u0001"), File("keep.txt", "x")));
        // The single notice is data.bin's binary warning; keep.txt raises none.
        Assert.Single(NoticeTexts(ui));

        var card = TestUi.Find<AttachmentCard>((Control)input).Single(card => card.Attachment.Name == "data.bin");
        // The card's only button is the one that removes it.
        TestUi.Find<Button>(card).Single().PerformClick();

        Assert.Equal(["keep.txt"], input.PendingAttachments.Select(file => file.Name));
        // Removing the card also clears the notice raised for that file.
        Assert.Empty(NoticeTexts(ui));
    }

    private static IEnumerable<string> NoticeTexts(TestUi ui)
        => TestUi.Find<ChatNoticeControl>((Control)ui.Chat.InputControl).Select(notice => notice.AccessibleName);

    private string File(string name, string text)
    {
        var path = Path.Combine(_folder, name);
        System.IO.File.WriteAllText(path, text);
        return path;
    }

    private static DataObject Files(params string[] paths)
    {
        var data = new DataObject();
        data.SetData(DataFormats.FileDrop, paths);
        return data;
    }

    /// <summary>
    /// Refuses .doc files the way a document converter does when it finds no text.
    /// </summary>
    private sealed class FailingProvider : IAttachmentContentProvider
    {
        /// <summary>
        /// Static so the test can read the exception after the paste; tests run one at a time, so
        /// no other test writes it meanwhile.
        /// </summary>
        internal static AttachmentContentException? Thrown;

        public IReadOnlyList<string> FileExtensions { get; } = [".doc"];

        public bool CanHandle(string fileName, string? mediaType) => fileName.EndsWith(".doc", StringComparison.Ordinal);

        /// <summary>
        /// The assignment inside throw records the exception and throws it in one expression, with
        /// NoExtractableText and the file's name.
        /// </summary>
        public ValueTask<AttachmentConversionResult> ConvertAsync(ChatFileAttachment attachment, CancellationToken cancellationToken = default)
            => throw (Thrown = new AttachmentContentException(new ChatNotice(ChatNoticeCode.NoExtractableText, attachment.Name)));
    }
}
