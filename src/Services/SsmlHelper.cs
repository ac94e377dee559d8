/*
 * Prepares text for SSML speech synthesis and cuts it into pieces sized by spoken length.
 * ProcessText strips any existing tags, XML-escapes the text, wraps configured keywords in
 * emphasis tags, then inserts break tags after punctuation and in place of '#'. ExtractPlainText
 * works on that output: it removes tags and undoes the escaping, so lengths count only what is
 * spoken. SplitText measures and chooses its cut on that plain text, then maps the cut back into
 * the tagged string.
 */
using System.Text.RegularExpressions;
using TTSElevenlabs.Exceptions;

namespace TTSElevenlabs.Services
{
    public static class SsmlHelper
    {
        /// <summary>
        /// Created once and shared by all calls, so pause lengths vary from one punctuation mark to
        /// the next.
        /// </summary>
        private static readonly Random _random = new Random();

        /// <summary>
        /// Processes input text to handle keyword emphasis and pauses for SSML synthesis.
        /// </summary>
        /// <param name="inputText">The raw input text.</param>
        /// <param name="emphasisKeywords">List of keywords for emphasis.</param>
        /// <returns>Processed SSML-compatible text.</returns>
        /// <exception cref="SsmlException">Thrown if text processing fails.</exception>
        public static string ProcessText(string inputText, List<string> emphasisKeywords)
        {
            try
            {
                // Null or whitespace input returns an empty string rather than throwing.
                if (string.IsNullOrWhiteSpace(inputText))
                {
                    Logger.Warn("Input text is empty or whitespace. Returning empty string.");
                    return string.Empty;
                }

                // Tags are stripped before escaping, so any '<' left afterwards, one with no
                // closing '>', becomes &lt;. Only the tags this method adds remain as markup. '&'
                // is escaped first so that the '&' introduced by &lt; and the other entities is
                // not escaped a second time.
                string processedText = inputText;

                // Remove existing SSML tags
                processedText = Regex.Replace(processedText, @"<[^>]+>", string.Empty);

                // Escape text to avoid malformed SSML
                processedText = processedText
                    .Replace("&", "&amp;")
                    .Replace("<", "&lt;")
                    .Replace(">", "&gt;")
                    .Replace("\"", "&quot;")
                    .Replace("'", "&apos;");

                // Apply keyword emphasis only if keywords exist
                if (emphasisKeywords != null && emphasisKeywords.Count > 0)
                {
                    // Keywords are applied longest first. Matching ignores case, but the
                    // replacement writes the keyword as configured, so keyword "Cloud" turns
                    // "cloud" into <emphasis level="moderate">Cloud</emphasis>. The \b boundaries
                    // stop "cat" from matching inside "category".
                    foreach (var keyword in emphasisKeywords.OrderByDescending(k => k.Length))
                    {
                        // Blank entries are skipped. A null entry would already have failed in the
                        // length sort above, which the outer catch turns into SsmlException.
                        if (!string.IsNullOrWhiteSpace(keyword))
                        {
                            // The lookaheads skip text inside a tag and inside an emphasis already
                            // added for a longer keyword, so no tag is nested or broken.
                            string pattern = @"\b" + Regex.Escape(keyword) + @"\b(?![^<]*>)(?![^<]*</emphasis>)";
                            string replacement = @"<emphasis level=""moderate"">" + keyword + @"</emphasis>";
                            processedText = Regex.Replace(processedText, pattern, replacement, RegexOptions.IgnoreCase);
                        }
                    }
                }

                // Insert random pauses for specific punctuation
                processedText = InsertRandomBreaks(processedText);

                // Ensure no trailing whitespace or empty segments
                processedText = processedText.Trim();
                // Trimming happens after breaks are inserted, so a trailing break tag stays while
                // surrounding whitespace goes. Input made only of tags, such as "<p></p>", strips
                // to nothing and returns empty here.
                if (string.IsNullOrEmpty(processedText))
                {
                    return string.Empty; // Return empty string instead of throwing
                }

                return processedText;
            }
            catch (Exception ex)
            {
                // Any failure is logged and rethrown as SsmlException with the original as its
                // inner exception.
                Logger.Error("Failed to process text into SSML: " + ex.Message);
                throw new SsmlException("Failed to process text into SSML.", ex);
            }
        }

        /// <summary>
        /// Splits text into chunks at a valid break point, targeting a character limit.
        /// </summary>
        /// <param name="text">The raw input text to split.</param>
        /// <param name="charLimit">The target character limit for the first chunk.</param>
        /// <returns>A tuple containing the first chunk and the remaining text.</returns>
        /// <exception cref="SsmlException">Thrown if splitting fails.</exception>
        public static (string chunk, string remaining) SplitText(string text, int charLimit)
        {
            try
            {
                // Empty text returns two empty strings, which ends the chunk loop in
                // TextToSpeechService, since that loop runs only while text remains.
                if (string.IsNullOrEmpty(text))
                {
                    Logger.Warn("Input text is empty. Returning empty chunks.");
                    return (string.Empty, string.Empty);
                }

                // This SsmlException is also caught by the catch below and wrapped again as
                // "Failed to split text."
                if (charLimit <= 0)
                {
                    Logger.Warn("Character limit must be greater than 0.");
                    throw new SsmlException("Character limit must be greater than 0.");
                }

                // Remove SSML tags to count plain text
                string plainText = ExtractPlainText(text);
                // Both the limit check and the break search use plain text, so tags, and entities
                // such as &amp; counted as one character, do not count toward charLimit. Text that
                // already fits is returned whole, tags included.
                if (plainText.Length <= charLimit)
                {
                    return (text, string.Empty);
                }

                // Find a valid break point (., !, ?, or space) within the last 200 characters of the limit
                int splitIndex = -1;
                // The search runs backwards from charLimit to at most 200 characters before it,
                // first looking for sentence-ending punctuation and then for whitespace. Example:
                // with plain text "Hello world. Bye now." and charLimit 12, it starts at index 12
                // (a space), finds '.' at index 11 and sets splitIndex to 12, just after the
                // period.
                for (int i = Math.Min(charLimit, plainText.Length - 1); i >= Math.Max(0, charLimit - 200); i--)
                {
                    if (plainText[i] == '.' || plainText[i] == '?' || plainText[i] == '!')
                    {
                        // A punctuation split falls after the mark; a whitespace split falls at
                        // the space itself.
                        splitIndex = i + 1;
                        break;
                    }
                }
                if (splitIndex == -1)
                {
                    for (int i = Math.Min(charLimit, plainText.Length - 1); i >= Math.Max(0, charLimit - 200); i--)
                    {
                        if (char.IsWhiteSpace(plainText[i]))
                        {
                            splitIndex = i;
                            break;
                        }
                    }
                }
                if (splitIndex == -1)
                {
                    // With no punctuation or whitespace in the 200-character window, the cut is
                    // forced at charLimit, possibly in the middle of a word.
                    splitIndex = charLimit; // Fallback to charLimit
                }

                // Map plain text index back to original text, accounting for SSML tags
                int originalIndex = 0;
                int plainIndex = 0;
                bool inTag = false;
                for (int i = 0; i < text.Length && plainIndex < splitIndex; i++)
                {
                    if (text[i] == '<')
                    {
                        inTag = true;
                    }
                    else if (text[i] == '>' && inTag)
                    {
                        inTag = false;
                    }
                    else if (!inTag)
                    {
                        // Counted as ExtractPlainText counts: leading whitespace is trimmed there,
                        // and an entity such as &amp; is one character, never cut in two.
                        if (plainIndex > 0 || !char.IsWhiteSpace(text[i])) plainIndex++;
                        if (text[i] == '&') i += Math.Max(0, Regex.Match(text.Substring(i), "^&(amp|lt|gt|quot|apos);").Length - 1);
                    }

                    if (plainIndex <= splitIndex)
                    {
                        originalIndex = i + 1;
                    }
                }

                // The break after a mark stays in the chunk with the mark.
                originalIndex += Regex.Match(text.Substring(originalIndex), "^<break[^>]*/>").Length;
                // A cut inside an emphasised keyword moves back to before its opening tag.
                int emphasisStart = text.Substring(0, originalIndex).LastIndexOf("<emphasis", StringComparison.Ordinal);
                if (emphasisStart > 0 && text.IndexOf("</emphasis>", emphasisStart, StringComparison.Ordinal) >= originalIndex) originalIndex = emphasisStart;

                // Ensure the chunk respects the character limit by checking plain text
                string chunk = text.Substring(0, originalIndex).Trim();
                string remaining = text.Substring(originalIndex).Trim();

                // Verify chunk length in plain text
                int chunkPlainTextLength = ExtractPlainText(chunk).Length;
                // As a final guard, the cut moves left one original character at a time until the
                // chunk's plain length is at most charLimit. This always holds on return, because
                // an empty chunk has length 0. Each step re-extracts the whole chunk.
                while (chunkPlainTextLength > charLimit && originalIndex > 0)
                {
                    originalIndex--;
                    chunk = text.Substring(0, originalIndex).Trim();
                    remaining = text.Substring(originalIndex).Trim();
                    chunkPlainTextLength = ExtractPlainText(chunk).Length;
                }

                return (chunk, remaining);
            }
            catch (Exception ex)
            {
                Logger.Error("Failed to split text: " + ex.Message);
                throw new SsmlException("Failed to split text.", ex);
            }
        }

        /// <summary>
        /// Extracts plain text from SSML by removing all tags, unescaping characters,
        /// and trimming leading and trailing whitespace.
        /// </summary>
        /// <param name="ssmlText">The SSML text to strip.</param>
        /// <returns>The trimmed plain text.</returns>
        /// <exception cref="SsmlException">Thrown if the text cannot be processed.</exception>
        public static string ExtractPlainText(string ssmlText)
        {
            try
            {
                // Null or empty input gives an empty string, so a length taken on the result is 0
                // rather than an exception.
                if (string.IsNullOrEmpty(ssmlText))
                {
                    return string.Empty;
                }

                // Remove SSML tags
                string plainText = Regex.Replace(ssmlText, @"<[^>]+>", string.Empty);

                // Unescape special characters
                // &amp; goes last, so text that read "&lt;" before escaping is not unescaped twice.
                plainText = plainText
                    .Replace("&lt;", "<")
                    .Replace("&gt;", ">")
                    .Replace("&quot;", "\"")
                    .Replace("&apos;", "'")
                    .Replace("&amp;", "&");

                // Callers therefore measure length without leading or trailing whitespace. For
                // example, "<speak> Hi &amp; bye </speak>" gives "Hi & bye", which is 8
                // characters.
                plainText = plainText.Trim();

                return plainText;
            }
            catch (Exception ex)
            {
                Logger.Error("Failed to extract plain text from SSML: " + ex.Message);
                throw new SsmlException("Failed to extract plain text from SSML.", ex);
            }
        }

        /// <summary>
        /// Inserts random pause durations for specific punctuation marks to simulate natural speech.
        /// </summary>
        /// <param name="text">The text containing punctuation like periods, commas, exclamation marks, question marks, colons, and hashes.</param>
        /// <returns>The text with inserted SSML break tags having randomized durations.</returns>
        private static string InsertRandomBreaks(string text)
        {
            // Define pause duration ranges (in milliseconds)
            var pauseRanges = new Dictionary<char, (int min, int max)>
                {
                    { '.', (700, 1000) },
                    { ',', (300, 500) },
                    { '!', (800, 1200) },
                    { '?', (700, 1000) },
                    { ':', (400, 600) }
                };

            // Insert breaks after specific punctuation
            // No break goes between digits, as in "3.5", "1,000" or "10:30".
            string result = Regex.Replace(text, @"([.?!,:])(?!(?<=\d[.,:])\d)(\s*)", match =>
            {
                // Each match is a punctuation mark plus the whitespace after it, and the break
                // goes between the two. For example, "Hi, there" becomes "Hi,<break time="412ms"/>
                // there".
                char punctuation = match.Groups[1].Value[0];
                string whitespace = match.Groups[2].Value;
                if (pauseRanges.TryGetValue(punctuation, out var range))
                {
                    // Random.Next excludes its upper bound, hence max + 1, so a '.' gets between
                    // 700 and 1000 ms inclusive.
                    int duration = _random.Next(range.min, range.max + 1);
                    return $"{punctuation}<break time=\"{duration}ms\"/>{whitespace}";
                }

                return match.Value;
            });

            // Insert breaks for # with longer duration (1.5 to 2.5 seconds)
            result = Regex.Replace(result, @"\s*#\s*", match =>
            {
                // '#' and any whitespace around it are replaced by the break alone. "Part one #
                // Part two" becomes "Part one<break time="2000ms"/>Part two", with the words
                // joined directly to the tag.
                int duration = _random.Next(1500, 2501);
                return $"<break time=\"{duration}ms\"/>";
            });

            return result;
        }
    }
}
