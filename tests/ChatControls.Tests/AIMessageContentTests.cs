/*
 * Checks how AIMessageContent turns a tool result string into message content. FromResult reads
 * serialized content JSON, either a "contents" array or a single object with a uri.
 * FromDisplayResult reads "content" blocks that carry a "type" field, or a bare data URI. Each
 * test pairs inputs that should parse with inputs for which the factory should return null.
 */
using Microsoft.Extensions.AI;

namespace TinyChat.Tests;

public class AIMessageContentTests
{
    [Fact]
    public void FromResultReadsSerializedContent()
    {
        // The outer "$type" is "ignored" and the text is still "hi", so only the nested contents
        // array decides the result.
        var wrapped = AIMessageContent.FromResult("""{"contents":[{"$type":"text","text":"hi"}],"$type":"ignored"}""");
        var link = AIMessageContent.FromResult("""{"uri":"https://example.org/a.pdf","mediaType":"application/pdf"}""");
        // A data URI is expected to become DataContent, not UriContent, with image/png taken from
        // the URI itself and the name from the "name" field.
        var inline = AIMessageContent.FromResult("""{"uri":"data:image/png;base64,AQI=","name":"dot.png"}""");

        Assert.Equal("hi", wrapped!.Text);
        Assert.Equal("application/pdf", Assert.IsType<UriContent>(Assert.Single(link!.Contents)).MediaType);
        var data = Assert.IsType<DataContent>(Assert.Single(inline!.Contents));
        Assert.Equal(("dot.png", "image/png"), (data.Name, data.MediaType));
    }

    [Fact]
    public void FromResultRejectsAnArrayWithABadElementAndPlainText()
    {
        // One element without a type discriminator makes the whole array null rather than a
        // shorter list.
        Assert.Null(AIMessageContent.FromResult("""[{"$type":"text","text":"a"},{"other":1}]"""));
        Assert.Null(AIMessageContent.FromResult("{not json"));
        Assert.Null(AIMessageContent.FromResult("plain words"));
    }

    [Fact]
    public void FromDisplayResultReadsContentBlocksAndDataUris()
    {
        var blocks = AIMessageContent.FromDisplayResult("""{"content":[{"type":"text","text":"see"},{"type":"image","data":"AQI=","mimeType":"image/png"},{"type":"image","data":"%%%","mimeType":"image/png"}]}""");
        // The surrounding spaces are expected to be trimmed before the data URI is recognized.
        var dataUri = AIMessageContent.FromDisplayResult(" data:image/png;base64,AQI= ");

        // The third block's data "%%%" is not valid base64, so it is kept as TextContent holding
        // the block's raw JSON. The image at index 1 maps to null here only because it is
        // DataContent.
        Assert.Equal(["see", null, """{"type":"image","data":"%%%","mimeType":"image/png"}"""],
            blocks!.Contents.Select(content => (content as TextContent)?.Text));
        Assert.IsType<DataContent>(blocks.Contents[1]);
        Assert.IsType<DataContent>(Assert.Single(dataUri!.Contents));
    }

    [Fact]
    public void FromDisplayResultLeavesProseAndBareTextBlocksAlone()
    {
        // "data:" followed by prose is not a data URI, so nothing is produced.
        Assert.Null(AIMessageContent.FromDisplayResult("data: the results follow"));
        // A block list holding only text, or a block without "type", yields null rather than
        // content.
        Assert.Null(AIMessageContent.FromDisplayResult("""[{"type":"text","text":"only text"}]"""));
        Assert.Null(AIMessageContent.FromDisplayResult("""[{"text":"no type"}]"""));
    }
}
