/*
 * Checks ChatDisplayTexts overrides and their fallback to localized text, and where
 * DetailTextTruncation cuts.
 */
namespace TinyChat.Tests;

public class DisplayTextTests
{
    [Fact]
    public void OverridesWinAndNullRestoresTheLocalizedText()
    {
        var texts = new ChatDisplayTexts { AttachmentTooLarge = "{0} > {1}" };
        var notice = new ChatNotice(ChatNoticeCode.AttachmentTooLarge, "a.txt", 10);

        Assert.Equal("a.txt > 10", texts.Format(notice));
        // Assigning null, past the null-forgiving operator, brings back the text that
        // ChatLocalization.Format gives.
        texts.AttachmentTooLarge = null!;
        Assert.Equal("a.txt is larger than the limit of 10 bytes.", texts.Format(notice));
        Assert.Equal(ChatLocalization.Format(notice), texts.Format(notice));
    }

    [Fact]
    public void TruncationCutsByLengthOrLinesAndKeepsWholeCharacters()
    {
        // A length of 0 does not cut, since the result is shaped by the line limit alone: two
        // lines kept, then an ellipsis.
        Assert.True(DetailTextTruncation.TryTruncate("a\nb\nc", 0, 2, out var lines));
        Assert.Equal("a\nb…", lines);
        // Cutting at 3 characters would split the emoji's surrogate pair at indexes 2 and 3, so
        // only "ab" is kept.
        Assert.True(DetailTextTruncation.TryTruncate("ab\U0001F600cd", 3, 0, out var surrogate));
        Assert.Equal("ab…", surrogate);
        // Only trailing spaces lie past 3 characters, so nothing is cut and the text returns
        // unchanged with false.
        Assert.False(DetailTextTruncation.TryTruncate("abc   ", 3, 0, out var blank));
        Assert.Equal("abc   ", blank);
    }
}
