/*
 * Runs a full text-to-speech job. It validates the input, converts it to SSML, then repeatedly
 * picks an access key with quota, cuts a chunk that fits that key, synthesizes the chunk to an MP3
 * and refreshes the key's remaining characters. ConvertTextToSpeechAsync does the checks and file
 * bookkeeping, ProcessTextWithSplittingAsync owns the chunk loop and the per-key character totals,
 * and GenerateAudioSegmentAsync makes the per-chunk client calls. The loop stops at the first
 * chunk that cannot be produced. The text not yet spoken is returned as plain text and written to
 * an "Unconverted_" file beside the MP3s. Quota totals reach the key manager and are saved only
 * after the loop ends.
 */
using System.Collections.Concurrent;
using System.Net;
using TTSElevenlabs.Exceptions;
using TTSElevenlabs.Models;

namespace TTSElevenlabs.Services
{
    public class TextToSpeechService
    {
        private readonly ElevenLabsClient _client;
        private readonly ApiKeyManager _apiKeyManager;
        private readonly ConfigManager _configManager;
        /// <summary>
        /// Together with SafeBuffer, 100 characters of each key's reported remaining quota are held
        /// back, so a key with 100 or fewer left gets no chunk at all.
        /// </summary>
        private const int BufferChars = 50; // Buffer for character limit adherence
        private const int SafeBuffer = 50; // Additional safety margin to ensure no overflow
        /// <summary>
        /// Static, so every instance in the process shares it. Once one deletion call succeeds,
        /// GenerateAudioSegmentAsync makes no further deletion attempts until the process restarts.
        /// </summary>
        private static bool voiceDeleted = false;
        /// <summary>
        /// Raised only after a run that produced at least one MP3; runs without output throw
        /// instead.
        /// </summary>
        public event Action? ConversionCompleted;

        public TextToSpeechService(ElevenLabsClient client, ApiKeyManager apiKeyManager, ConfigManager configManager)
        {
            _client = client ?? throw new ArgumentNullException(nameof(client));
            _apiKeyManager = apiKeyManager ?? throw new ArgumentNullException(nameof(apiKeyManager));
            _configManager = configManager ?? throw new ArgumentNullException(nameof(configManager));
        }

        /// <summary>
        /// Converts text to speech using the ElevenLabs API, saving audio files and unconverted text.
        /// </summary>
        public async Task<(string[] outputFiles, string remainingText)> ConvertTextToSpeechAsync(
            string inputText,
            Voice selectedVoice,
            string baseName,
            string outputDir,
            string modelId,
            float stability,
            float similarity,
            float style,
            float speed,
            bool useSpeakerBoost,
            IWebProxy? proxy)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(inputText))
                {
                    Logger.Error("Input text is empty or whitespace.");
                    throw new TextToSpeechException("Input text cannot be empty.");
                }

                if (selectedVoice == null || string.IsNullOrWhiteSpace(selectedVoice.VoiceId))
                {
                    Logger.Error("Selected voice is invalid or missing VoiceId.");
                    throw new TextToSpeechException("Selected voice is invalid or missing VoiceId.");
                }

                if (string.IsNullOrEmpty(modelId))
                {
                    Logger.Error("Model ID is empty.");
                    throw new TextToSpeechException("Model ID cannot be empty.");
                }

                // Keyword emphasis comes from configuration. Input made only of tags yields an
                // empty result and is rejected here.
                string processedText = SsmlHelper.ProcessText(inputText, _configManager.EmphasisKeywords);
                if (string.IsNullOrEmpty(processedText))
                {
                    Logger.Error("Processed SSML text is empty after processing.");
                    throw new TextToSpeechException("Processed SSML text is empty after processing.");
                }

                // One timestamp names every MP3 and the unconverted-text file of a run, so the
                // files from one run can be matched up.
                string dateTimeSuffix = DateTime.Now.ToString("yyyy_MM_dd_HHmmss");
                string unconvertedFilePath = Path.Combine(outputDir, $"Unconverted_{baseName}_{dateTimeSuffix}.txt");

                // Writability is probed with a real file before any API call, so no quota is spent
                // when output cannot be saved. A missing directory also fails here.
                if (!IsPathWritable(outputDir))
                {
                    Logger.Error($"No write permission for output directory: {outputDir}");
                    throw new TextToSpeechException($"No write permission for output directory: {outputDir}");
                }

                var (allSegmentsSuccessful, outputFiles, unconvertedText) = await ProcessTextWithSplittingAsync(
                    processedText,
                    selectedVoice.VoiceId,
                    baseName,
                    outputDir,
                    dateTimeSuffix,
                    modelId,
                    stability,
                    similarity,
                    style,
                    speed,
                    useSpeakerBoost,
                    unconvertedFilePath,
                    proxy);

                if (!allSegmentsSuccessful)
                {
                    Logger.Warn("Some segments failed to process.");
                }

                // The leftover text is saved before the no-output check below, so even a run that
                // produced nothing keeps its unspoken text on disk. The log shows only the first
                // 100 characters.
                if (!string.IsNullOrEmpty(unconvertedText))
                {
                    File.WriteAllText(unconvertedFilePath, unconvertedText);
                    Logger.Warn($"Unconverted text remains at: {unconvertedFilePath}. Please process the remaining text: {unconvertedText.Substring(0, Math.Min(100, unconvertedText.Length))}...");
                }

                if (!outputFiles.Any())
                {
                    Logger.Error("No output files were created.");
                    throw new TextToSpeechException("Conversion completed, but no output files were created.");
                }

                Logger.Info($"Conversion completed successfully. Output files: {string.Join(", ", outputFiles)}");
                ConversionCompleted?.Invoke();
                return (outputFiles.ToArray(), unconvertedText);
            }
            catch (TextToSpeechException ex)
            {
                // A TextToSpeechException passes through unchanged. Anything else, such as an
                // SsmlException from ProcessText or an IO error while writing the leftover file,
                // is wrapped in a generic TextToSpeechException below.
                Logger.Error("Text-to-speech conversion failed: " + ex.Message);
                throw;
            }
            catch (Exception ex)
            {
                Logger.Error("Unexpected error during text-to-speech conversion: " + ex.Message);
                throw new TextToSpeechException("An unexpected error occurred during text-to-speech conversion.", ex);
            }
        }


        private async Task<(bool allSegmentsSuccessful, List<string> outputFiles, string remainingText)> ProcessTextWithSplittingAsync(
            string fullText,
            string voiceId,
            string baseName,
            string outputDir,
            string dateTimeSuffix,
            string modelId,
            float stability,
            float similarity,
            float style,
            float speed,
            bool useSpeakerBoost,
            string unconvertedFilePath,
            IWebProxy proxy)
        {
            // Numbers the output files and advances only after a chunk's file exists and its quota
            // has been refreshed.
            int idx = 1;
            string textToProcess = fullText;
            var outputFiles = new List<string>();
            bool allSegmentsSuccessful = true;
            string remainingText = string.Empty;
            // Totals the plain characters actually sent per key across the run. The totals are
            // applied in one pass after the loop, even when the loop stopped on an error, so
            // chunks already spoken are still charged.
            var usedApiKeys = new Dictionary<string, int>(); // Track keys and characters used

            bool hasMoreSegments = false;

            while (!string.IsNullOrEmpty(textToProcess))
            {
                // Key selection asks for room for the whole remaining text. The returned key's own
                // quota then decides how much of it goes into this chunk.
                int chunkLength = SsmlHelper.ExtractPlainText(textToProcess).Length;
                var apiKeyTuple = await _apiKeyManager.SelectSuitableApiKey(chunkLength);

                if (apiKeyTuple.HasValue)
                {
                    var (apiKey, remainingChars, _) = apiKeyTuple.Value;
                    // Example: with 12,000 characters left and a key holding 5,000, this gives
                    // min(5,000 - 100, 12,000) = 4,900, and SplitText cuts a chunk of at most that
                    // many plain characters.
                    int maxChunkLength = Math.Min(remainingChars - BufferChars - SafeBuffer, chunkLength);

                    if (maxChunkLength <= 0)
                    {
                        Logger.Warn($"Insufficient remaining characters ({remainingChars}) for key {apiKey.Substring(0, 8)}.... Stopping processing.");
                        allSegmentsSuccessful = false;
                        // Every stop path records the unspoken text as plain text with tags
                        // removed. The unconverted file is therefore readable, and feeding it back
                        // in recreates pauses and emphasis.
                        remainingText = SsmlHelper.ExtractPlainText(textToProcess);
                        break;
                    }

                    var (chunk, textAfterChunk) = SsmlHelper.SplitText(textToProcess, maxChunkLength);
                    if (string.IsNullOrEmpty(chunk))
                    {
                        Logger.Warn("No valid chunk created, stopping.");
                        allSegmentsSuccessful = false;
                        remainingText = SsmlHelper.ExtractPlainText(textToProcess);
                        break;
                    }

                    int actualChunkLength = SsmlHelper.ExtractPlainText(chunk).Length;
                    hasMoreSegments = !string.IsNullOrEmpty(textAfterChunk);

                    try
                    {
                        string outPath;
                        // A run that fits in one chunk gets "name_suffix.mp3". Otherwise every
                        // file, including the first, carries its index: "name_1_suffix.mp3",
                        // "name_2_suffix.mp3", and so on.
                        if (!hasMoreSegments && idx == 1)
                        {
                            outPath = Path.Combine(outputDir, $"{baseName}_{dateTimeSuffix}.mp3");
                        }
                        else
                        {
                            outPath = Path.Combine(outputDir, $"{baseName}_{idx}_{dateTimeSuffix}.mp3");
                        }

                        // Each chunk gets its own speak root element, because chunks are cut from
                        // one SSML body that has none.
                        string ssml = $"<speak>{chunk}</speak>";

                        await GenerateAudioSegmentAsync(apiKey, ssml, voiceId, outPath, modelId, stability, similarity, style, speed, useSpeakerBoost, proxy);

                        // Checked again here, after GenerateAudioSegmentAsync has already checked,
                        // so a missing file never reaches outputFiles.
                        if (!File.Exists(outPath))
                        {
                            Logger.Error($"Audio file was not created at: {outPath}");
                            throw new TextToSpeechException($"Failed to create audio file at: {outPath}");
                        }

                        outputFiles.Add(outPath);

                        // Update quota in database
                        if (usedApiKeys.ContainsKey(apiKey))
                        {
                            usedApiKeys[apiKey] += actualChunkLength;
                        }
                        else
                        {
                            usedApiKeys[apiKey] = actualChunkLength;
                        }

                        // Verify remaining characters after request
                        var (newRemainingChars, _) = await _client.GetRemainingCharactersAsync(apiKey);
                        // The key manager's stored count is replaced by the figure just read from
                        // the service, so the next key selection sees the real balance rather than
                        // an estimate.
                        await _apiKeyManager.SetRemainingChars(apiKey, newRemainingChars);

                        idx++;
                        // The loop moves on to the rest only after the file and quota refresh
                        // succeed. A failure therefore leaves textToProcess at the chunk that
                        // failed, and that chunk becomes remainingText.
                        textToProcess = textAfterChunk;
                        remainingText = SsmlHelper.ExtractPlainText(textAfterChunk);
                    }
                    catch (Exception ex)
                    {
                        // Any failure in this chunk ends the whole run: a missing voice, short
                        // quota, API error or missing file. Later chunks are not attempted.
                        Logger.Error($"Failed to process chunk {idx}: {ex.Message}");
                        allSegmentsSuccessful = false;
                        remainingText = SsmlHelper.ExtractPlainText(textToProcess);
                        break;
                    }
                }
                else
                {
                    // Key selection does not depend on the length asked for, so a smaller
                    // request would find no key either: the run ends with this text unspoken.
                    Logger.Warn($"No suitable key found for chunk length {chunkLength}. Stopping processing.");
                    allSegmentsSuccessful = false;
                    remainingText = SsmlHelper.ExtractPlainText(textToProcess);
                    break;
                }
            }

            // Update quotas for all used keys
            foreach (var (key, charsUsed) in usedApiKeys)
            {
                // Only keys that produced at least one file appear here, each charged once with
                // its run total.
                await _apiKeyManager.UpdateQuota(key, charsUsed);
            }

            // Runs once after all UpdateQuota calls, including when the loop broke early.
            await _apiKeyManager.SaveChangesAsync();
            return (allSegmentsSuccessful, outputFiles, remainingText);
        }

        private async Task GenerateAudioSegmentAsync(
            string apiKey,
            string ssml,
            string voiceId,
            string outPath,
            string modelId,
            float stability,
            float similarity,
            float style,
            float speed,
            bool useSpeakerBoost,
            IWebProxy proxy)
        {
            try
            {
                // Verify voice exists
                var voices = await _client.GetVoicesAsync();
                // The voice list is fetched again for every chunk. A voice missing from it fails
                // the chunk before any quota is checked.
                if (!voices.Any(v => v.VoiceId == voiceId))
                {
                    Logger.Error($"Voice ID {voiceId} not found in available voices.");
                    throw new TextToSpeechException($"Voice ID {voiceId} is not available.");
                }

                // Verify character usage before TTS request
                var (initialRemainingChars, _) = await _client.GetRemainingCharactersAsync(apiKey);
                // The <speak> wrapper is stripped, so only spoken characters are compared with the
                // balance just fetched. This check adds to the 100-character reserve already
                // applied when the chunk was cut.
                int chunkLength = SsmlHelper.ExtractPlainText(ssml).Length;
                if (initialRemainingChars < chunkLength)
                {
                    Logger.Error($"Key {apiKey.Substring(0, 8)}... has insufficient characters. Remaining: {initialRemainingChars}, Required: {chunkLength}");
                    throw new TextToSpeechException($"Key has insufficient characters. Remaining: {initialRemainingChars}, Required: {chunkLength}");
                }

                bool success = await _client.GenerateMp3Async(apiKey, voiceId, ssml, outPath, proxy, stability, similarity, style, modelId, useSpeakerBoost, speed);
                if (!success)
                {
                    Logger.Error($"GenerateMp3Async returned false for {outPath}. Voice may have been deleted or is not available.");
                    throw new TextToSpeechException($"Failed to generate audio for segment at {outPath}. Voice may have been deleted or is not available.");
                }

                // A true result is not relied on alone; the file must also exist on disk.
                if (!File.Exists(outPath))
                {
                    Logger.Error($"Audio file was not created at {outPath} after GenerateMp3Async returned true.");
                    throw new TextToSpeechException($"Failed to create audio file at {outPath}.");
                }

                // Deletion uses a separately created client, disposed afterwards, and the chunk's
                // key. A false result or a thrown error leaves the flag false, so the next chunk
                // tries again. A deletion error is logged without failing the chunk.
                if (!voiceDeleted)
                {
                    // Delete the voice after audio generation
                    using (var client = new ElevenLabsClient())
                    {
                        try
                        {
                            bool deleted = await client.DeleteVoiceAsync(apiKey, voiceId);
                            if (deleted)
                            {
                                voiceDeleted = true;
                            }
                            return;
                        }
                        catch (Exception ex)
                        {
                            Logger.Error($"Failed to delete voice with ID {voiceId} after audio generation: {ex.Message}");
                            // Continue execution even if voice deletion fails
                        }
                    }
                }


            }
            catch (Exception ex)
            {
                // Every failure, including the TextToSpeechExceptions thrown above, is rewrapped
                // with the output path. The chunk loop logs it and stops the run.
                Logger.Error($"Failed to generate audio at {outPath}: {ex.Message}");
                throw new TextToSpeechException($"Failed to generate audio at {outPath}", ex);
            }
        }

        private bool IsPathWritable(string directory)
        {
            try
            {
                // A GUID name keeps the probe from colliding with existing files, and the probe is
                // deleted right after writing. Any exception, such as a missing folder or denied
                // access, is reported as not writable.
                string testFile = Path.Combine(directory, $"test_write_{Guid.NewGuid()}.txt");
                File.WriteAllText(testFile, "test");
                File.Delete(testFile);
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error($"Failed to verify write permission for directory {directory}: {ex.Message}");
                return false;
            }
        }
    }
}
