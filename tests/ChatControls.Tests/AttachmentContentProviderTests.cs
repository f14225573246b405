/*
 * Runs the three attachment content providers each on its own. CanHandle decides from file name
 * and media type whether a provider takes a file. ConvertAsync returns the contents sent to the
 * model together with any notices for the user.
 */
using Microsoft.Extensions.AI;

namespace TinyChat.Tests;

public class AttachmentContentProviderTests
{
    [Fact]
    public async Task TheTextProviderWrapsTheDecodedTextWithTheFileName()
    {
        var provider = new TextAttachmentContentProvider();
        // The first three bytes are the UTF-8 byte order mark; the expected text "hi" shows it is
        // dropped while decoding.
        var file = new ChatFileAttachment("a.md", "text/markdown", new byte[] { 0xEF, 0xBB, 0xBF, (byte)'h', (byte)'i' });

        var result = await provider.ConvertAsync(file);

        // A .json name is accepted even with the generic octet-stream media type, while a png is
        // left to another provider.
        Assert.True(provider.CanHandle("data.json", "application/octet-stream"));
        Assert.False(provider.CanHandle("photo.png", "image/png"));
        Assert.Equal("--- BEGIN ATTACHED FILE: a.md (text/markdown) ---\nhi\n--- END ATTACHED FILE: a.md ---", Assert.IsType<TextContent>(Assert.Single(result.Contents)).Text);
        Assert.Empty(result.Notices);
    }

    [Fact]
    public async Task TheImageProviderSendsTheImageAsNamedData()
    {
        var provider = new ImageAttachmentContentProvider();
        var file = new ChatFileAttachment("p.png", "image/png", new byte[] { 1, 2 });

        var result = await provider.ConvertAsync(file);

        // A .png name alone is refused when the media type is octet-stream, so this provider goes
        // by media type.
        Assert.False(provider.CanHandle("p.png", "application/octet-stream"));
        var data = Assert.IsType<DataContent>(Assert.Single(result.Contents));
        Assert.Equal(("p.png", "image/png"), (data.Name, data.MediaType));
        Assert.Equal(new byte[] { 1, 2 }, data.Data.ToArray());
    }

    [Fact]
    public async Task TheBinaryProviderTakesAnyFileWithAWarning()
    {
        // The binary provider accepts any file, but its result carries a Warning notice naming the
        // file.
        var result = await new BinaryAttachmentContentProvider().ConvertAsync(new ChatFileAttachment("x.bin", "application/octet-stream", new byte[] { 0 }));

        Assert.IsType<DataContent>(Assert.Single(result.Contents));
        var notice = Assert.Single(result.Notices);
        Assert.Equal((ChatNoticeCode.BinaryAttachment, "x.bin", ChatNoticeSeverity.Warning), (notice.Code, notice.FileName, notice.Severity));
    }
}
