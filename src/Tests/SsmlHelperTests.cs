/*
 * Checks the three text operations of the static SsmlHelper: wrapping listed keywords in moderate
 * emphasis tags, cutting text into a first piece that fits a character limit plus the rest, and
 * stripping tags back to plain text. Every method is static and takes its input as arguments, so
 * the tests need no setup or shared state. The expected strings are exact, which means spacing,
 * punctuation and tag attributes all matter; only the random break lengths are matched loosely.
 */
using System.Collections.Generic;
using Xunit;
using TTSElevenlabs.Services;
using TTSElevenlabs.Exceptions;

namespace TTSElevenlabs.Tests;

public class SsmlHelperTests
{
    [Fact]
    public void ProcessText_NoEmphasisKeywords_ReturnsPlainText()
    {
        // Arrange
        string text = "Hello, world!";
        List<string> emphasisKeywords = new();

        // Act
        string result = SsmlHelper.ProcessText(text, emphasisKeywords);

        // Assert
        // No emphasis tags; only the random breaks after punctuation are added.
        Assert.Matches("^Hello,<break time=\"\\d+ms\"/> world!<break time=\"\\d+ms\"/>$", result);
        // Marks between digits are part of a number and get no break.
        Assert.Matches("^It is 3.5 by 1,000 at 10:30.<break time=\"\\d+ms\"/>$", SsmlHelper.ProcessText("It is 3.5 by 1,000 at 10:30.", emphasisKeywords));
    }

    [Fact]
    public void ProcessText_WithEmphasisKeywords_AppliesEmphasis()
    {
        // Arrange
        string text = "Hello, God is great!";
        // Only the listed keyword is wrapped, and the text around it is kept character for
        // character apart from the random breaks after punctuation.
        List<string> emphasisKeywords = new() { "God" };

        // Act
        string result = SsmlHelper.ProcessText(text, emphasisKeywords);

        // Assert
        Assert.Matches("^Hello,<break time=\"\\d+ms\"/> <emphasis level=\"moderate\">God</emphasis> is great!<break time=\"\\d+ms\"/>$", result);
    }

    [Fact]
    public void ProcessText_EmptyText_ReturnsEmptyString()
    {
        // Arrange
        string text = "";
        // Empty text returns empty even when keywords are listed, so no stray tags appear.
        List<string> emphasisKeywords = new() { "God" };

        // Act
        string result = SsmlHelper.ProcessText(text, emphasisKeywords);

        // Assert
        Assert.Equal("", result);
    }

    [Fact]
    public void SplitText_ShortText_NoSplit()
    {
        // Arrange
        string text = "Hello, world!";
        int charLimit = 100;

        // Act
        var (processedText, remainingText) = SsmlHelper.SplitText(text, charLimit);

        // Assert
        Assert.Equal("Hello, world!", processedText);
        // When the whole text fits, the remainder is an empty string, not null.
        Assert.Equal("", remainingText);
    }

    [Fact]
    public void SplitText_LongText_SplitsAtSentenceBoundary()
    {
        // Arrange
        string text = "Hello, world! This is a test sentence. Another sentence here.";
        // With a limit of 20, 'Hello, world!' (13 characters) fits but adding the next sentence
        // would not, so the cut falls after the first sentence end and the space before 'This' is
        // dropped from the remainder.
        int charLimit = 20;

        // Act
        var (processedText, remainingText) = SsmlHelper.SplitText(text, charLimit);

        // Assert
        Assert.Equal("Hello, world!", processedText);
        Assert.Equal("This is a test sentence. Another sentence here.", remainingText);
    }

    [Fact]
    public void SplitText_ProcessedText_KeepsMarksBreaksAndEntitiesWhole()
    {
        // Each cut falls after a period; the period and its break stay in the chunk, also when the
        // rest of an earlier cut is split again.
        var (first, rest) = SsmlHelper.SplitText(SsmlHelper.ProcessText("One two. Three four. Five six.", new()), 10);
        var (second, last) = SsmlHelper.SplitText(rest, 12);
        Assert.Matches("^One two.<break time=\"\\d+ms\"/>$", first);
        Assert.Matches("^Three four.<break time=\"\\d+ms\"/>$", second);
        Assert.Matches("^Five six.<break time=\"\\d+ms\"/>$", last);
        // An escaped character counts as one and is never cut in two.
        var (chunk, remaining) = SsmlHelper.SplitText(SsmlHelper.ProcessText("Tom & Jerry \"run\" fast today", new()), 19);
        Assert.Equal("Tom &amp; Jerry &quot;run&quot;", chunk);
        Assert.Equal("fast today", remaining);
    }

    [Fact]
    public void SplitText_LongText_SplitsAtWordBoundary()
    {
        // Arrange
        string text = "Hello world this is a test sentence";
        // No sentence end lies within 10 characters, so the cut falls at a space instead: 'Hello'
        // (5 characters) fits and 'Hello world' (11) doesn't.
        int charLimit = 10;

        // Act
        var (processedText, remainingText) = SsmlHelper.SplitText(text, charLimit);

        // Assert
        Assert.Equal("Hello", processedText);
        Assert.Equal("world this is a test sentence", remainingText);
    }

    [Fact]
    public void SplitText_InvalidCharLimit_ThrowsSsmlException()
    {
        // Arrange
        string text = "Hello, world!";
        // Zero is the smallest rejected limit, and the exact message of the wrapped inner
        // exception is asserted.
        int charLimit = 0;

        // Act & Assert
        var exception = Assert.Throws<SsmlException>(() => SsmlHelper.SplitText(text, charLimit));
        Assert.Equal("Character limit must be greater than 0.", exception.InnerException?.Message);
    }

    [Fact]
    public void ExtractPlainText_WithSsmlTags_RemovesTags()
    {
        // Arrange
        string text = "Hello, <emphasis level=\"strong\">world</emphasis>!";

        // Act
        string result = SsmlHelper.ExtractPlainText(text);

        // Assert
        Assert.Equal("Hello, world!", result);
    }

    [Fact]
    public void ExtractPlainText_NoSsmlTags_ReturnsOriginalText()
    {
        // Arrange
        string text = "Hello, world!";

        // Act
        string result = SsmlHelper.ExtractPlainText(text);

        // Assert
        Assert.Equal("Hello, world!", result);
    }

    [Fact]
    public void ExtractPlainText_EmptyText_ReturnsEmptyString()
    {
        // Arrange
        string text = "";

        // Act
        string result = SsmlHelper.ExtractPlainText(text);

        // Assert
        Assert.Equal("", result);
    }
}
