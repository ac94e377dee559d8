/*
 * Drives TextToSpeechService through mocked ElevenLabsClient, ApiKeyManager and ConfigManager
 * objects, testing the public ConvertTextToSpeechAsync and, by reflection, the private
 * ProcessTextWithSplittingAsync and GenerateAudioSegmentAsync. Each success test sets up the mocks
 * the same way: a key comes from SelectSuitableApiKey, GenerateMp3Async writes a small file at the
 * path the service picks, and the quota calls answer. The test then counts calls to check that
 * each produced file has one generation and two remaining-characters queries, and each key one
 * quota update.
 * Every test works in its own GUID-named folder under the system temp path and deletes it at the
 * end. Failure tests make key selection or generation fail and expect TextToSpeechException.
 */
using Moq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using TTSElevenlabs.Exceptions;
using TTSElevenlabs.Models;
using TTSElevenlabs.Services;
using Xunit;

namespace TTSElevenlabs.Tests
{
    /// <summary>
    /// xUnit creates a new instance of this class for every [Fact], so the constructor runs before
    /// each test and no setup or recorded call on the mocks carries over from one test to the next.
    /// </summary>
    public class TextToSpeechServiceTests
    {
        /// <summary>
        /// Client mock. Its GenerateMp3Async callbacks create the file at the path they are handed,
        /// so the paths the service returns point at files that exist and can be deleted during
        /// cleanup.
        /// </summary>
        private readonly Mock<ElevenLabsClient> _clientMock;
        /// <summary>
        /// Key manager mock. SelectSuitableApiKey supplies the three-element tuple the service
        /// starts from, and UpdateQuota is counted once per key used.
        /// </summary>
        private readonly Mock<ApiKeyManager> _apiKeyManagerMock;
        /// <summary>
        /// The ConvertTextToSpeechAsync tests give EmphasisKeywords an empty list. The
        /// private-method tests set nothing on this mock.
        /// </summary>
        private readonly Mock<ConfigManager> _configManagerMock;
        /// <summary>
        /// Built once per test from the mock objects. Setups made later inside a test still take
        /// effect, because Moq looks up setups when each call happens, not when the service is
        /// constructed.
        /// </summary>
        private readonly TextToSpeechService _service;

        public TextToSpeechServiceTests()
        {
            // Moq subclasses these concrete classes at runtime, so setups only take hold on
            // overridable members, and new Mock<T>() with no arguments needs a constructor Moq can
            // call without arguments.
            _clientMock = new Mock<ElevenLabsClient>();
            _apiKeyManagerMock = new Mock<ApiKeyManager>();
            _configManagerMock = new Mock<ConfigManager>();
            // The service and the test share the same mock instances, and Verify depends on that
            // to count the calls the service makes.
            _service = new TextToSpeechService(_clientMock.Object, _apiKeyManagerMock.Object, _configManagerMock.Object);
            // The service checks the voice list for every chunk; all tests use voice_123.
            _clientMock.Setup(c => c.GetVoicesAsync()).ReturnsAsync(new List<Voice> { new Voice { VoiceId = "voice_123" } });
            // Marks the voice as deleted already, so no chunk deletes it through a real client,
            // which would go out to the network.
            typeof(TextToSpeechService).GetField("voiceDeleted", BindingFlags.NonPublic | BindingFlags.Static)!.SetValue(null, true);
        }

        /// <summary>
        /// A 13-character text, with key selection returning 1000 as its second element, must give
        /// exactly one file, no leftover text, and a single call each to key selection, generation,
        /// quota update and the remaining-characters lookup.
        /// </summary>
        [Fact]
        public async Task ConvertTextToSpeechAsync_ShortText_Success()
        {
            // Arrange
            var inputText = "Hello, world!";
            var voice = new Voice { VoiceId = "voice_123" };
            var baseName = "test";
            // A new GUID folder per test keeps files from parallel or repeated runs apart. The
            // recursive delete at the end removes it together with its contents.
            var outputDir = Path.Combine(Path.GetTempPath(), "TTSElevenlabs", "Output", Guid.NewGuid().ToString());
            var modelId = "eleven_turbo_v2_5";
            // These settings only pass through. The matchers in this test accept any float or
            // bool, and only the segment tests near the end check the exact values that reach
            // GenerateMp3Async.
            var stability = 0.5f;
            var similarity = 0.75f;
            var style = 0.0f;
            var speed = 1.0f;
            var useSpeakerBoost = true;
            IWebProxy? proxy = null;

            // Ensure output directory exists
            Directory.CreateDirectory(outputDir);

            // Setup configManager
            _configManagerMock
                .Setup(m => m.EmphasisKeywords)
                .Returns(new List<string>());

            // Setup ApiKeyManager to return valid key
            _apiKeyManagerMock
                .Setup(m => m.SelectSuitableApiKey(It.IsAny<int>()))
                .ReturnsAsync(("sk_123", 1000, 0));

            // Setup ElevenLabsClient to succeed
            _clientMock
                .Setup(c => c.GenerateMp3Async(
                    It.IsAny<string>(),
                    It.IsAny<string>(),
                    It.IsAny<string>(),
                    It.IsAny<string>(),
                    It.IsAny<IWebProxy>(),
                    It.IsAny<float>(),
                    It.IsAny<float>(),
                    It.IsAny<float>(),
                    It.IsAny<string>(),
                    It.IsAny<bool>(),
                    It.IsAny<float>()))
                .Callback<string, string, string, string, IWebProxy, float, float, float, string, bool, float>((apiKey, voiceId, ssml, outPath, proxy, stab, sim, sty, modId, boost, spd) =>
                {
                    // Writing to outPath makes a file exist under whatever name the service chose,
                    // so the cleanup loop finds it. The same callback runs on every matching call.
                    File.WriteAllBytes(outPath, new byte[] { 0xFF, 0xD8, 0xFF }); // Dummy MP3 data
                })
                .ReturnsAsync(true);

            // Setup ApiKeyManager UpdateQuota
            _apiKeyManagerMock
                .Setup(m => m.UpdateQuota(It.IsAny<string>(), It.IsAny<int>()));

            // Setup GetRemainingCharactersAsync
            _clientMock
                .Setup(c => c.GetRemainingCharactersAsync(It.IsAny<string>()))
                .ReturnsAsync((900, 0));

            // Act
            var (outputFilePaths, unconvertedText) = await _service.ConvertTextToSpeechAsync(
                inputText, voice, baseName, outputDir, modelId, stability, similarity, style, speed, useSpeakerBoost, proxy);

            // Assert
            Assert.Single(outputFilePaths);
            Assert.Contains($"{baseName}_", outputFilePaths[0]); // Match the new file name pattern
            // The file name must keep the .mp3 extension as well as the base-name prefix checked
            // above.
            Assert.EndsWith(".mp3", outputFilePaths[0]);
            // Assert.Empty also fails on null, so the service has to return an empty string, not
            // null, once all of the text was converted.
            Assert.Empty(unconvertedText);

            // A 13-character input must lead to exactly one key selection, not a second one.
            _apiKeyManagerMock.Verify(m => m.SelectSuitableApiKey(It.IsAny<int>()), Times.Once);
            // Passing the local proxy (null) instead of It.IsAny makes this Verify check that the
            // service handed null on to GenerateMp3Async and did not put a proxy of its own in its
            // place.
            _clientMock.Verify(c => c.GenerateMp3Async(
                It.IsAny<string>(),
                It.IsAny<string>(),
                It.IsAny<string>(),
                It.IsAny<string>(),
                proxy,
                It.IsAny<float>(),
                It.IsAny<float>(),
                It.IsAny<float>(),
                It.IsAny<string>(),
                It.IsAny<bool>(),
                It.IsAny<float>()), Times.Once);
            // One quota report for the one file produced.
            _apiKeyManagerMock.Verify(m => m.UpdateQuota(It.IsAny<string>(), It.IsAny<int>()), Times.Once);
            // Two remaining-characters queries, one before and one after the single generation.
            // The long-text test scales this same count with the number of files.
            _clientMock.Verify(c => c.GetRemainingCharactersAsync(It.IsAny<string>()), Times.Exactly(2));

            // Clean up
            foreach (var file in outputFilePaths)
                if (File.Exists(file)) File.Delete(file);
            Directory.Delete(outputDir, true);
        }

        /// <summary>
        /// Four sentences of input must yield more than one file. The test does not fix the chunk
        /// count. It requires per-file counts for the key selection and the other client calls,
        /// and one quota update for the one key.
        /// </summary>
        [Fact]
        public async Task ConvertTextToSpeechAsync_LongTextWithSplitting_Success()
        {
            // Arrange
            var longText = "Hello, world! This is a long sentence that needs to be split into multiple chunks. It is designed to test the splitting logic. Another sentence to ensure it splits correctly.";
            var voice = new Voice { VoiceId = "voice_123" };
            var baseName = "test";
            var outputDir = Path.Combine(Path.GetTempPath(), "TTSElevenlabs", "Output", Guid.NewGuid().ToString());
            var modelId = "eleven_turbo_v2_5";
            var stability = 0.5f;
            var similarity = 0.75f;
            var style = 0.0f;
            var speed = 1.0f;
            var useSpeakerBoost = true;
            IWebProxy? proxy = null;

            // Ensure output directory exists
            Directory.CreateDirectory(outputDir);

            // Setup configManager to allow splitting (EmphasisKeywords not special)
            _configManagerMock
                .Setup(m => m.EmphasisKeywords)
                .Returns(new List<string>());

            // Setup ApiKeyManager to return valid key; 150 leaves 50 characters per chunk after
            // the 100 the service holds back, so the text splits
            _apiKeyManagerMock
                .Setup(m => m.SelectSuitableApiKey(It.IsAny<int>()))
                .ReturnsAsync(("sk_123", 150, 0));

            // Setup ElevenLabsClient for chunk generation (multiple chunks due to length)
            _clientMock
                .Setup(c => c.GenerateMp3Async(
                    It.IsAny<string>(),
                    It.IsAny<string>(),
                    It.IsAny<string>(),
                    It.IsAny<string>(),
                    It.IsAny<IWebProxy>(),
                    It.IsAny<float>(),
                    It.IsAny<float>(),
                    It.IsAny<float>(),
                    It.IsAny<string>(),
                    It.IsAny<bool>(),
                    It.IsAny<float>()))
                .Callback<string, string, string, string, IWebProxy, float, float, float, string, bool, float>((apiKey, voiceId, ssml, outPath, proxy, stab, sim, sty, modId, boost, spd) =>
                {
                    // Runs once per chunk with that chunk's own outPath, so every chunk leaves its
                    // own file for cleanup.
                    File.WriteAllBytes(outPath, new byte[] { 0xFF, 0xD8, 0xFF }); // Dummy MP3 data for each chunk
                })
                .ReturnsAsync(true);

            // Setup ApiKeyManager UpdateQuota
            _apiKeyManagerMock
                .Setup(m => m.UpdateQuota(It.IsAny<string>(), It.IsAny<int>()))
                .Returns(Task.CompletedTask);

            // Setup GetRemainingCharactersAsync
            _clientMock
                .Setup(c => c.GetRemainingCharactersAsync(It.IsAny<string>()))
                .ReturnsAsync((900, 0));

            // Act
            var (outputFilePaths, unconvertedText) = await _service.ConvertTextToSpeechAsync(
                longText, voice, baseName, outputDir, modelId, stability, similarity, style, speed, useSpeakerBoost, proxy);

            // Assert
            Assert.True(outputFilePaths.Length > 1); // Multiple chunks created
            // Every chunk path has to end in .mp3, not only the first one.
            Assert.All(outputFilePaths, filePath => Assert.EndsWith(".mp3", filePath));
            Assert.Empty(unconvertedText);

            // The service picks a key again for each chunk, so there is one selection per file.
            _apiKeyManagerMock.Verify(m => m.SelectSuitableApiKey(It.IsAny<int>()), Times.Exactly(outputFilePaths.Length));
            // Tying the count to outputFilePaths.Length links generation to the returned paths.
            // With 3 paths, GenerateMp3Async must have run exactly 3 times, so a chunk that was
            // generated but not returned, or generated twice, fails here.
            _clientMock.Verify(c => c.GenerateMp3Async(
                It.IsAny<string>(),
                It.IsAny<string>(),
                It.IsAny<string>(),
                It.IsAny<string>(),
                proxy,
                It.IsAny<float>(),
                It.IsAny<float>(),
                It.IsAny<float>(),
                It.IsAny<string>(),
                It.IsAny<bool>(),
                It.IsAny<float>()), Times.Exactly(outputFilePaths.Length));
            // The one key gets a single quota update with its run total.
            _apiKeyManagerMock.Verify(m => m.UpdateQuota(It.IsAny<string>(), It.IsAny<int>()), Times.Once);
            // Two remaining-characters queries per file, one before and one after each generation.
            _clientMock.Verify(c => c.GetRemainingCharactersAsync(It.IsAny<string>()), Times.Exactly(2 * outputFilePaths.Length));

            // Clean up
            foreach (var file in outputFilePaths)
                if (File.Exists(file)) File.Delete(file);
            Directory.Delete(outputDir, true);
        }

        /// <summary>
        /// Same as the short-text case, but with a real WebProxy object. Both the setup and the
        /// Verify take that object instead of a matcher, so the test requires the service to
        /// forward the caller's proxy unchanged.
        /// </summary>
        [Fact]
        public async Task ConvertTextToSpeechAsync_WithProxy_Success()
        {
            // Arrange
            var inputText = "Hello, world!";
            var voice = new Voice { VoiceId = "voice_123" };
            var baseName = "test";
            var outputDir = Path.Combine(Path.GetTempPath(), "TTSElevenlabs", "Output", Guid.NewGuid().ToString());
            var modelId = "eleven_turbo_v2_5";
            var stability = 0.5f;
            var similarity = 0.75f;
            var style = 0.0f;
            var speed = 1.0f;
            var useSpeakerBoost = true;
            // This object, not It.IsAny, goes into the GenerateMp3Async setup and Verify below.
            IWebProxy? proxy = new WebProxy("http://proxy.example.com:8080");

            // Ensure output directory exists
            Directory.CreateDirectory(outputDir);

            // Setup configManager
            _configManagerMock
                .Setup(m => m.EmphasisKeywords)
                .Returns(new List<string>());

            // Setup ApiKeyManager to return valid key
            _apiKeyManagerMock
                .Setup(m => m.SelectSuitableApiKey(It.IsAny<int>()))
                .ReturnsAsync(("sk_123", 1000, 0));

            // Setup ElevenLabsClient to succeed
            _clientMock
                .Setup(c => c.GenerateMp3Async(
                    It.IsAny<string>(),
                    It.IsAny<string>(),
                    It.IsAny<string>(),
                    It.IsAny<string>(),
                    proxy,
                    It.IsAny<float>(),
                    It.IsAny<float>(),
                    It.IsAny<float>(),
                    It.IsAny<string>(),
                    It.IsAny<bool>(),
                    It.IsAny<float>()))
                .Callback<string, string, string, string, IWebProxy, float, float, float, string, bool, float>((apiKey, voiceId, ssml, outPath, proxy, stab, sim, sty, modId, boost, spd) =>
                {
                    // This callback runs only for calls that match the setup, and the setup here
                    // matches on the proxy object above instead of any proxy.
                    File.WriteAllBytes(outPath, new byte[] { 0xFF, 0xD8, 0xFF }); // Dummy MP3 data
                })
                .ReturnsAsync(true);

            // Setup ApiKeyManager UpdateQuota
            _apiKeyManagerMock
                .Setup(m => m.UpdateQuota(It.IsAny<string>(), It.IsAny<int>()));

            // Setup GetRemainingCharactersAsync
            _clientMock
                .Setup(c => c.GetRemainingCharactersAsync(It.IsAny<string>()))
                .ReturnsAsync((900, 0));

            // Act
            var (outputFilePaths, unconvertedText) = await _service.ConvertTextToSpeechAsync(
                inputText, voice, baseName, outputDir, modelId, stability, similarity, style, speed, useSpeakerBoost, proxy);

            // Assert
            Assert.Single(outputFilePaths);
            Assert.Contains($"{baseName}_", outputFilePaths[0]); // Match the new file name pattern
            Assert.EndsWith(".mp3", outputFilePaths[0]);
            // As in the short-text case, full conversion leaves an empty string, not null.
            Assert.Empty(unconvertedText);

            _apiKeyManagerMock.Verify(m => m.SelectSuitableApiKey(It.IsAny<int>()), Times.Once);
            // Fails if GenerateMp3Async received null or some proxy other than the one the caller
            // passed in.
            _clientMock.Verify(c => c.GenerateMp3Async(
                It.IsAny<string>(),
                It.IsAny<string>(),
                It.IsAny<string>(),
                It.IsAny<string>(),
                proxy,
                It.IsAny<float>(),
                It.IsAny<float>(),
                It.IsAny<float>(),
                It.IsAny<string>(),
                It.IsAny<bool>(),
                It.IsAny<float>()), Times.Once);
            // A single quota update for the single file, whether or not a proxy is used.
            _apiKeyManagerMock.Verify(m => m.UpdateQuota(It.IsAny<string>(), It.IsAny<int>()), Times.Once);
            _clientMock.Verify(c => c.GetRemainingCharactersAsync(It.IsAny<string>()), Times.Exactly(2));

            // Clean up
            foreach (var file in outputFilePaths)
                if (File.Exists(file)) File.Delete(file);
            Directory.Delete(outputDir, true);
        }

        /// <summary>
        /// Key selection returns a key with 130 characters and then none. For this 48-character
        /// sentence the test expects one file, leftover text that still holds the sentence's
        /// closing words, and exactly two key selections.
        /// </summary>
        [Fact]
        public async Task ConvertTextToSpeechAsync_UnconvertedText_WarnsAndReturnsRemainingText()
        {
            // Arrange
            var fullText = "This is a long sentence that won\u0027t fit entirely.";
            var voice = new Voice { VoiceId = "voice_123" };
            var baseName = "test";
            // This folder also takes any other file the service writes for the leftover text, and
            // the recursive delete removes those too.
            var outputDir = Path.Combine(Path.GetTempPath(), "TTSElevenlabs", "Output", Guid.NewGuid().ToString());
            var modelId = "eleven_turbo_v2_5";
            var stability = 0.5f;
            var similarity = 0.75f;
            var style = 0.0f;
            var speed = 1.0f;
            var useSpeakerBoost = true;
            IWebProxy? proxy = null;

            // Ensure output directory exists
            Directory.CreateDirectory(outputDir);

            // Setup configManager
            _configManagerMock
                .Setup(m => m.EmphasisKeywords)
                .Returns(new List<string>());

            // Setup ApiKeyManager to return valid key (sufficient for splitting)
            _apiKeyManagerMock
                .SetupSequence(m => m.SelectSuitableApiKey(It.IsAny<int>()))
                .ReturnsAsync(("sk_123", 130, 0)) // Enough for splitting, but not for full text
                .ReturnsAsync(((string, int, long)?)null); // Then no key, which ends the run

            // Setup ElevenLabsClient to succeed for first chunk only
            _clientMock
                .Setup(c => c.GenerateMp3Async(
                    It.IsAny<string>(),
                    It.IsAny<string>(),
                    It.IsAny<string>(),
                    It.IsAny<string>(),
                    It.IsAny<IWebProxy>(),
                    It.IsAny<float>(),
                    It.IsAny<float>(),
                    It.IsAny<float>(),
                    It.IsAny<string>(),
                    It.IsAny<bool>(),
                    It.IsAny<float>()))
                .Callback<string, string, string, string, IWebProxy, float, float, float, string, bool, float>((apiKey, voiceId, ssml, outPath, proxy, stab, sim, sty, modId, boost, spd) =>
                {
                    // Every generation call here succeeds. The leftover text comes from the key
                    // results the test arranged, not from a failed call.
                    File.WriteAllBytes(outPath, new byte[] { 0xFF, 0xD8, 0xFF }); // Dummy MP3 data for first chunk
                })
                .ReturnsAsync(true);

            // Setup ApiKeyManager UpdateQuota
            _apiKeyManagerMock
                .Setup(m => m.UpdateQuota(It.IsAny<string>(), It.IsAny<int>()))
                .Returns(Task.CompletedTask);

            // Setup GetRemainingCharactersAsync
            _clientMock
                .Setup(c => c.GetRemainingCharactersAsync(It.IsAny<string>()))
                .ReturnsAsync((900, 0));

            // Act
            var (outputFilePaths, unconvertedText) = await _service.ConvertTextToSpeechAsync(
                fullText, voice, baseName, outputDir, modelId, stability, similarity, style, speed, useSpeakerBoost, proxy);

            // Assert
            Assert.Single(outputFilePaths);
            // The service must return the text it did not convert instead of dropping it silently.
            Assert.NotEmpty(unconvertedText);
            Assert.Contains("won't fit entirely", unconvertedText); // Expect remaining text to be non-empty

            _apiKeyManagerMock.Verify(m => m.SelectSuitableApiKey(It.IsAny<int>()), Times.Exactly(2)); // Two checks: one for the first chunk, one that finds no key for the rest
            // Exactly one generation is expected even though text is left over, so the remainder
            // must not be sent to the client in this run.
            _clientMock.Verify(c => c.GenerateMp3Async(
                It.IsAny<string>(),
                It.IsAny<string>(),
                It.IsAny<string>(),
                It.IsAny<string>(),
                proxy,
                It.IsAny<float>(),
                It.IsAny<float>(),
                It.IsAny<float>(),
                It.IsAny<string>(),
                It.IsAny<bool>(),
                It.IsAny<float>()), Times.Once);
            // One quota update and two remaining-characters queries, matching the single file.
            _apiKeyManagerMock.Verify(m => m.UpdateQuota(It.IsAny<string>(), It.IsAny<int>()), Times.Once);
            _clientMock.Verify(c => c.GetRemainingCharactersAsync(It.IsAny<string>()), Times.Exactly(2));

            // Clean up
            foreach (var file in outputFilePaths)
                if (File.Exists(file)) File.Delete(file);
            Directory.Delete(outputDir, true);
        }

        /// <summary>
        /// Key selection returns a null key with zeros for the other two elements, and the service
        /// must refuse with TextToSpeechException. No GenerateMp3Async setup is made for this test.
        /// </summary>
        [Fact]
        public async Task ConvertTextToSpeechAsync_NoSuitableApiKey_ThrowsTextToSpeechException()
        {
            // Arrange
            var inputText = "Hello, world!";
            var voice = new Voice { VoiceId = "voice_123" };
            var baseName = "test";
            // The folder is created even though no file is expected, because Directory.Delete at
            // the end throws DirectoryNotFoundException if the folder is missing.
            var outputDir = Path.Combine(Path.GetTempPath(), "TTSElevenlabs", "Output", Guid.NewGuid().ToString());
            var modelId = "eleven_turbo_v2_5";
            var stability = 0.5f;
            var similarity = 0.75f;
            var style = 0.0f;
            var speed = 1.0f;
            var useSpeakerBoost = true;
            IWebProxy? proxy = null;

            // Ensure output directory exists
            Directory.CreateDirectory(outputDir);

            // Setup configManager
            _configManagerMock
                .Setup(m => m.EmphasisKeywords)
                .Returns(new List<string>());

            // Setup ApiKeyManager to return invalid key
            _apiKeyManagerMock
                .Setup(m => m.SelectSuitableApiKey(It.IsAny<int>()))
                .ReturnsAsync((null, 0, 0));

            // Act & Assert
            await Assert.ThrowsAsync<TextToSpeechException>(() => _service.ConvertTextToSpeechAsync(
                inputText, voice, baseName, outputDir, modelId, stability, similarity, style, speed, useSpeakerBoost, proxy));

            // Clean up
            Directory.Delete(outputDir, true);
        }

        /// <summary>
        /// GenerateMp3Async throws ElevenLabsException, and the test requires TextToSpeechException
        /// to come out of ConvertTextToSpeechAsync. Assert.ThrowsAsync matches the exact type, so
        /// the client's exception must not escape as it is, and neither may a subclass of the
        /// expected type.
        /// </summary>
        [Fact]
        public async Task ConvertTextToSpeechAsync_GenerateMp3Fails_ThrowsTextToSpeechException()
        {
            // Arrange
            var inputText = "Hello, world!";
            var voice = new Voice { VoiceId = "voice_123" };
            var baseName = "test";
            // Gets its own folder like the success tests, so any partial output the failed call
            // leaves behind is deleted along with it.
            var outputDir = Path.Combine(Path.GetTempPath(), "TTSElevenlabs", "Output", Guid.NewGuid().ToString());
            var modelId = "eleven_turbo_v2_5";
            var stability = 0.5f;
            var similarity = 0.75f;
            var style = 0.0f;
            var speed = 1.0f;
            var useSpeakerBoost = true;
            IWebProxy? proxy = null;

            // Ensure output directory exists
            Directory.CreateDirectory(outputDir);

            // Setup configManager
            _configManagerMock
                .Setup(m => m.EmphasisKeywords)
                .Returns(new List<string>());

            // Setup ApiKeyManager to return valid key
            _apiKeyManagerMock
                .Setup(m => m.SelectSuitableApiKey(It.IsAny<int>()))
                .ReturnsAsync(("sk_123", 1000, 0));

            // Setup ElevenLabsClient to fail
            _clientMock
                .Setup(c => c.GenerateMp3Async(
                    It.IsAny<string>(),
                    It.IsAny<string>(),
                    It.IsAny<string>(),
                    It.IsAny<string>(),
                    It.IsAny<IWebProxy>(),
                    It.IsAny<float>(),
                    It.IsAny<float>(),
                    It.IsAny<float>(),
                    It.IsAny<string>(),
                    It.IsAny<bool>(),
                    It.IsAny<float>()))
                .ThrowsAsync(new ElevenLabsException("Failed to generate MP3."));

            // Act & Assert
            await Assert.ThrowsAsync<TextToSpeechException>(() => _service.ConvertTextToSpeechAsync(
                inputText, voice, baseName, outputDir, modelId, stability, similarity, style, speed, useSpeakerBoost, proxy));

            // Clean up
            Directory.Delete(outputDir, true);
        }

        /// <summary>
        /// Calls the private splitting method directly with a ready-made suffix and leftover-file
        /// path. It expects success, one file, empty leftover text and a single call to each of the
        /// four mocked members, with nothing set up on ConfigManager.
        /// </summary>
        [Fact]
        public async Task ProcessTextWithSplittingAsync_ShortText_Success()
        {
            // Arrange
            var fullText = "Hello, world!";
            var voiceId = "voice_123";
            var baseName = "test";
            var outputDir = Path.Combine(Path.GetTempPath(), "TTSElevenlabs", "Output", Guid.NewGuid().ToString());
            // Formats the current time as year, month, day and time joined by underscores. The
            // same string goes to the service and also makes up the leftover file name below.
            var dateTimeSuffix = DateTime.Now.ToString("yyyy_MM_dd_HHmmss");
            var modelId = "eleven_turbo_v2_5";
            var stability = 0.5f;
            var similarity = 0.75f;
            var style = 0.0f;
            var speed = 1.0f;
            var useSpeakerBoost = true;
            // With baseName "test" this gives "Unconverted_test_", then the suffix, then ".txt".
            // The path below puts that file inside this test's own folder.
            var unconvertedFileName = $"Unconverted_{baseName}_{dateTimeSuffix}.txt";
            var unconvertedFilePath = Path.Combine(outputDir, unconvertedFileName);
            IWebProxy? proxy = null;

            // Setup ApiKeyManager
            _apiKeyManagerMock
                .Setup(m => m.SelectSuitableApiKey(It.IsAny<int>()))
                .ReturnsAsync(("sk_123", 1000, 0));
            // Matches any proxy, while the Verify further down requires the null proxy passed in.
            _clientMock
                .Setup(c => c.GenerateMp3Async(
                    It.IsAny<string>(),
                    It.IsAny<string>(),
                    It.IsAny<string>(),
                    It.IsAny<string>(),
                    It.IsAny<IWebProxy>(),
                    It.IsAny<float>(),
                    It.IsAny<float>(),
                    It.IsAny<float>(),
                    It.IsAny<string>(),
                    It.IsAny<bool>(),
                    It.IsAny<float>()))
                .Callback<string, string, string, string, IWebProxy, float, float, float, string, bool, float>((apiKey, voiceId, ssml, outPath, proxy, stab, sim, sty, modId, boost, spd) =>
                {
                    File.WriteAllBytes(outPath, new byte[] { 0xFF, 0xD8, 0xFF }); // Dummy MP3 data
                })
                .ReturnsAsync(true);
            // No Returns here. The long-text variant returns Task.CompletedTask explicitly.
            _apiKeyManagerMock
                .Setup(m => m.UpdateQuota(It.IsAny<string>(), It.IsAny<int>()));
            _clientMock
                .Setup(c => c.GetRemainingCharactersAsync(It.IsAny<string>()))
                .ReturnsAsync((900, 0));

            // Create output directory
            Directory.CreateDirectory(outputDir);

            // Act
            var (success, outputFilePaths, unconvertedText) = await InvokeProcessTextWithSplittingAsync(
                fullText, voiceId, baseName, outputDir, dateTimeSuffix, modelId, stability, similarity, style, speed, useSpeakerBoost, unconvertedFilePath, proxy);

            // Assert
            Assert.True(success);
            // The private method returns a List<string>, so the splitting tests use Count where
            // the public method's array uses Length.
            Assert.Single(outputFilePaths);
            // Empty leftover means the whole input was converted in this one call.
            Assert.Empty(unconvertedText);

            _apiKeyManagerMock.Verify(m => m.SelectSuitableApiKey(It.IsAny<int>()), Times.Once);
            // These counts match the public short-text test, so the per-file calls are expected to
            // happen inside this private method, not around it.
            _clientMock.Verify(c => c.GenerateMp3Async(
                It.IsAny<string>(),
                It.IsAny<string>(),
                It.IsAny<string>(),
                It.IsAny<string>(),
                proxy,
                It.IsAny<float>(),
                It.IsAny<float>(),
                It.IsAny<float>(),
                It.IsAny<string>(),
                It.IsAny<bool>(),
                It.IsAny<float>()), Times.Once);
            _apiKeyManagerMock.Verify(m => m.UpdateQuota(It.IsAny<string>(), It.IsAny<int>()), Times.Once);
            _clientMock.Verify(c => c.GetRemainingCharactersAsync(It.IsAny<string>()), Times.Exactly(2));

            // Clean up
            foreach (var file in outputFilePaths)
                if (File.Exists(file)) File.Delete(file);
            // Deletes the folder along with the leftover-text file, if the service created one
            // there.
            Directory.Delete(outputDir, true);
        }

        /// <summary>
        /// Three sentences, expected to give more than one file. Key selection and generation must
        /// happen once per file, the remaining-characters query twice per file, and the quota
        /// update once for the one key.
        /// </summary>
        [Fact]
        public async Task ProcessTextWithSplittingAsync_LongTextWithSplitting_Success()
        {
            // Arrange
            var longText = "This is a long sentence. It will be split into multiple chunks. Each chunk will be processed individually.";
            var voiceId = "voice_123";
            var baseName = "test";
            var outputDir = Path.Combine(Path.GetTempPath(), "TTSElevenlabs", "Output", Guid.NewGuid().ToString());
            var dateTimeSuffix = DateTime.Now.ToString("yyyy_MM_dd_HHmmss");
            var modelId = "eleven_turbo_v2_5";
            var stability = 0.5f;
            var similarity = 0.75f;
            var style = 0.0f;
            var speed = 1.0f;
            var useSpeakerBoost = true;
            var unconvertedFileName = $"Unconverted_{baseName}_{dateTimeSuffix}.txt";
            var unconvertedFilePath = Path.Combine(outputDir, unconvertedFileName);
            IWebProxy? proxy = null;

            // Setup ApiKeyManager; 150 leaves 50 characters per chunk, so the text splits
            _apiKeyManagerMock
                .Setup(m => m.SelectSuitableApiKey(It.IsAny<int>()))
                .ReturnsAsync(("sk_123", 150, 0));
            // Unlike the public tests, this setup itself matches on the null proxy, so only calls
            // that carry no proxy run the file-writing callback.
            _clientMock
                .Setup(c => c.GenerateMp3Async(
                    It.IsAny<string>(),
                    It.IsAny<string>(),
                    It.IsAny<string>(),
                    It.IsAny<string>(),
                    proxy,
                    It.IsAny<float>(),
                    It.IsAny<float>(),
                    It.IsAny<float>(),
                    It.IsAny<string>(),
                    It.IsAny<bool>(),
                    It.IsAny<float>()))
                .Callback<string, string, string, string, IWebProxy, float, float, float, string, bool, float>((apiKey, voiceId, ssml, outPath, proxy, stab, sim, sty, modId, boost, spd) =>
                {
                    File.WriteAllBytes(outPath, new byte[] { 0xFF, 0xD8, 0xFF }); // Dummy MP3 data for each chunk
                })
                .ReturnsAsync(true);
            // Returns a completed task so that awaiting UpdateQuota inside the service finishes at
            // once.
            _apiKeyManagerMock
                .Setup(m => m.UpdateQuota(It.IsAny<string>(), It.IsAny<int>()))
                .Returns(Task.CompletedTask);
            _clientMock
                .Setup(c => c.GetRemainingCharactersAsync(It.IsAny<string>()))
                .ReturnsAsync((900, 0));

            // Create output directory
            Directory.CreateDirectory(outputDir);

            // Act
            var (success, outputFilePaths, unconvertedText) = await InvokeProcessTextWithSplittingAsync(
                longText, voiceId, baseName, outputDir, dateTimeSuffix, modelId, stability, similarity, style, speed, useSpeakerBoost, unconvertedFilePath, proxy);

            // Assert
            Assert.True(success);
            Assert.True(outputFilePaths.Count > 1); // Multiple chunks created
            Assert.Empty(unconvertedText);

            _apiKeyManagerMock.Verify(m => m.SelectSuitableApiKey(It.IsAny<int>()), Times.Exactly(outputFilePaths.Count));
            // With N files there must be N key selections, N generations, 2N remaining-characters
            // queries and one quota update for the one key.
            _clientMock.Verify(c => c.GenerateMp3Async(
                It.IsAny<string>(),
                It.IsAny<string>(),
                It.IsAny<string>(),
                It.IsAny<string>(),
                proxy,
                It.IsAny<float>(),
                It.IsAny<float>(),
                It.IsAny<float>(),
                It.IsAny<string>(),
                It.IsAny<bool>(),
                It.IsAny<float>()), Times.Exactly(outputFilePaths.Count));
            _apiKeyManagerMock.Verify(m => m.UpdateQuota(It.IsAny<string>(), It.IsAny<int>()), Times.Once);
            _clientMock.Verify(c => c.GetRemainingCharactersAsync(It.IsAny<string>()), Times.Exactly(2 * outputFilePaths.Count));

            // Clean up
            foreach (var file in outputFilePaths)
                if (File.Exists(file)) File.Delete(file);
            Directory.Delete(outputDir, true);
        }

        /// <summary>
        /// Same inputs and key results as the public leftover test, but called on the private
        /// method. Success comes back false, which makes the public method warn, yet the leftover
        /// text is returned rather than dropped.
        /// </summary>
        [Fact]
        public async Task ProcessTextWithSplittingAsync_UnconvertedText_WarnsAndReturnsRemainingText()
        {
            // Arrange
            var fullText = "This is a long sentence that won\u0027t fit entirely.";
            var voiceId = "voice_123";
            var baseName = "test";
            var outputDir = Path.Combine(Path.GetTempPath(), "TTSElevenlabs", "Output", Guid.NewGuid().ToString());
            var dateTimeSuffix = DateTime.Now.ToString("yyyy_MM_dd_HHmmss");
            var modelId = "eleven_turbo_v2_5";
            var stability = 0.5f;
            var similarity = 0.75f;
            var style = 0.0f;
            var speed = 1.0f;
            var useSpeakerBoost = true;
            var unconvertedFileName = $"Unconverted_{baseName}_{dateTimeSuffix}.txt";
            var unconvertedFilePath = Path.Combine(outputDir, unconvertedFileName);
            // Null proxy, which the GenerateMp3Async setup and Verify below both match exactly.
            IWebProxy? proxy = null;

            // Setup ApiKeyManager to return valid key (sufficient for splitting)
            _apiKeyManagerMock
                .SetupSequence(m => m.SelectSuitableApiKey(It.IsAny<int>()))
                .ReturnsAsync(("sk_123", 130, 0)) // Enough for splitting, but not for full text
                .ReturnsAsync(((string, int, long)?)null); // Then no key, which ends the run
            _clientMock
                .Setup(c => c.GenerateMp3Async(
                    It.IsAny<string>(),
                    It.IsAny<string>(),
                    It.IsAny<string>(),
                    It.IsAny<string>(),
                    proxy,
                    It.IsAny<float>(),
                    It.IsAny<float>(),
                    It.IsAny<float>(),
                    It.IsAny<string>(),
                    It.IsAny<bool>(),
                    It.IsAny<float>()))
                .Callback<string, string, string, string, IWebProxy, float, float, float, string, bool, float>((apiKey, voiceId, ssml, outPath, proxy, stab, sim, sty, modId, boost, spd) =>
                {
                    File.WriteAllBytes(outPath, new byte[] { 0xFF, 0xD8, 0xFF }); // Dummy MP3 data for first chunk
                })
                .ReturnsAsync(true);
            _apiKeyManagerMock
                .Setup(m => m.UpdateQuota(It.IsAny<string>(), It.IsAny<int>()))
                .Returns(Task.CompletedTask);
            _clientMock
                .Setup(c => c.GetRemainingCharactersAsync(It.IsAny<string>()))
                .ReturnsAsync((900, 0));

            // Create output directory
            Directory.CreateDirectory(outputDir);

            // Act
            var (success, outputFilePaths, unconvertedText) = await InvokeProcessTextWithSplittingAsync(
                fullText, voiceId, baseName, outputDir, dateTimeSuffix, modelId, stability, similarity, style, speed, useSpeakerBoost, unconvertedFilePath, proxy);

            // Assert
            Assert.False(success);
            // Only the first part of the text becomes a file.
            Assert.Single(outputFilePaths);
            Assert.NotEmpty(unconvertedText);
            Assert.Contains("won't fit entirely", unconvertedText); // Expect remaining text to be non-empty

            _apiKeyManagerMock.Verify(m => m.SelectSuitableApiKey(It.IsAny<int>()), Times.Exactly(2)); // Two checks: one for the first chunk, one that finds no key for the rest
            // Exactly one generation. The text that remains is returned to the caller and is not
            // sent to the client.
            _clientMock.Verify(c => c.GenerateMp3Async(
                It.IsAny<string>(),
                It.IsAny<string>(),
                It.IsAny<string>(),
                It.IsAny<string>(),
                proxy,
                It.IsAny<float>(),
                It.IsAny<float>(),
                It.IsAny<float>(),
                It.IsAny<string>(),
                It.IsAny<bool>(),
                It.IsAny<float>()), Times.Once);
            // One quota update and two remaining-characters queries, both matching the single file.
            _apiKeyManagerMock.Verify(m => m.UpdateQuota(It.IsAny<string>(), It.IsAny<int>()), Times.Once);
            _clientMock.Verify(c => c.GetRemainingCharactersAsync(It.IsAny<string>()), Times.Exactly(2));

            // Clean up
            foreach (var file in outputFilePaths)
                if (File.Exists(file)) File.Delete(file);
            Directory.Delete(outputDir, true);
        }

        /// <summary>
        /// Calls the private segment method with concrete values and verifies GenerateMp3Async got
        /// each value in its own place. The segment method takes ssml before voiceId and puts
        /// modelId early and proxy last, while GenerateMp3Async takes voiceId first and modelId
        /// near the end, so a swapped argument fails the exact-value Verify.
        /// </summary>
        [Fact]
        public async Task GenerateAudioSegmentAsync_Success()
        {
            // Arrange
            var apiKey = "sk_123";
            // The exact string the setup and Verify expect to reach GenerateMp3Async unchanged.
            var ssml = "<speak>Hello, world!</speak>";
            var voiceId = "voice_123";
            // A single GUID-named file directly in the temp folder, with no per-test folder, so
            // only this file needs deleting afterwards.
            var outPath = Path.Combine(Path.GetTempPath(), $"test_{Guid.NewGuid()}.mp3");
            var modelId = "eleven_turbo_v2_5";
            var stability = 0.5f;
            var similarity = 0.75f;
            var style = 0.0f;
            var speed = 1.0f;
            var useSpeakerBoost = true;
            IWebProxy? proxy = null;

            // Setup ElevenLabsClient to succeed
            _clientMock
                .Setup(c => c.GetVoicesAsync())
                .ReturnsAsync(new List<Voice> { new Voice { VoiceId = "voice_123" } });
            // These two setups make a voice list containing voiceId, and a remaining figure for
            // apiKey, available if the segment method asks for them. Only the generation call is
            // verified.
            _clientMock
                .Setup(c => c.GetRemainingCharactersAsync(apiKey))
                .ReturnsAsync((1000, 0));
            // Matching on all eleven exact values means the callback and the true result apply
            // only when every argument lines up. Otherwise the Verify below fails.
            _clientMock
                .Setup(c => c.GenerateMp3Async(apiKey, voiceId, ssml, outPath, proxy, stability, similarity, style, modelId, useSpeakerBoost, speed))
                .Callback(() => File.WriteAllBytes(outPath, new byte[] { 0xFF, 0xD8, 0xFF })) // Dummy MP3 data
                .ReturnsAsync(true);

            // Act
            await InvokeGenerateAudioSegmentAsync(apiKey, ssml, voiceId, outPath, modelId, stability, similarity, style, speed, useSpeakerBoost, proxy);

            // Assert
            _clientMock.Verify(c => c.GenerateMp3Async(apiKey, voiceId, ssml, outPath, proxy, stability, similarity, style, modelId, useSpeakerBoost, speed), Times.Once);

            // Clean up
            if (File.Exists(outPath)) File.Delete(outPath);
        }

        /// <summary>
        /// GenerateMp3Async returns false instead of throwing, and the segment method must turn
        /// that false result into TextToSpeechException.
        /// </summary>
        [Fact]
        public async Task GenerateAudioSegmentAsync_ApiCallFails_ThrowsTextToSpeechException()
        {
            // Arrange
            var apiKey = "sk_123";
            var ssml = "<speak>Hello, world!</speak>";
            var voiceId = "voice_123";
            var outPath = Path.Combine(Path.GetTempPath(), $"test_{Guid.NewGuid()}.mp3");
            var modelId = "eleven_turbo_v2_5";
            var stability = 0.5f;
            var similarity = 0.75f;
            var style = 0.0f;
            var speed = 1.0f;
            var useSpeakerBoost = true;
            IWebProxy? proxy = null;

            // Setup ElevenLabsClient to fail
            _clientMock
                .Setup(c => c.GetVoicesAsync())
                .ReturnsAsync(new List<Voice> { new Voice { VoiceId = "voice_123" } });
            _clientMock
                .Setup(c => c.GetRemainingCharactersAsync(apiKey))
                .ReturnsAsync((1000, 0));
            // Any-argument matchers here, so the false result applies whatever values the segment
            // method forwards.
            _clientMock
                .Setup(c => c.GenerateMp3Async(
                    It.IsAny<string>(),
                    It.IsAny<string>(),
                    It.IsAny<string>(),
                    It.IsAny<string>(),
                    It.IsAny<IWebProxy>(),
                    It.IsAny<float>(),
                    It.IsAny<float>(),
                    It.IsAny<float>(),
                    It.IsAny<string>(),
                    It.IsAny<bool>(),
                    It.IsAny<float>()))
                .ReturnsAsync(false);

            // Act & Assert
            await Assert.ThrowsAsync<TextToSpeechException>(() => InvokeGenerateAudioSegmentAsync(apiKey, ssml, voiceId, outPath, modelId, stability, similarity, style, speed, useSpeakerBoost, proxy));

            // Clean up
            if (File.Exists(outPath)) File.Delete(outPath);
        }

        // Helper methods to invoke private methods using reflection
        private async Task<(bool success, List<string> OutputFilePaths, string UnconvertedText)> InvokeProcessTextWithSplittingAsync(
            string fullText, string voiceId, string baseName, string outputDir, string dateTimeSuffix, string modelId,
            float stability, float similarity, float style, float speed, bool useSpeakerBoost, string unconvertedFilePath, IWebProxy? proxy)
        {
            // Finds the private instance method by name. If it is renamed, method is null and the
            // method! dereference below throws NullReferenceException. If an overload is added,
            // GetMethod throws AmbiguousMatchException.
            var method = typeof(TextToSpeechService).GetMethod("ProcessTextWithSplittingAsync", BindingFlags.NonPublic | BindingFlags.Instance);
            // The array must follow the private method's parameter order exactly, with the floats
            // and bool boxed on the way in. The cast needs the task's tuple types to be bool,
            // List<string> and string in that order. The tuple element names do not matter at
            // runtime.
            var task = (Task<(bool success, List<string> OutputFilePaths, string UnconvertedText)>)method!.Invoke(_service, new object?[] {
                fullText, voiceId, baseName, outputDir, dateTimeSuffix, modelId, stability, similarity, style, speed, useSpeakerBoost, unconvertedFilePath, proxy
            })!;
            // Awaiting the task rethrows any exception stored in it with its own type, which is
            // what lets tests use Assert.ThrowsAsync. An exception thrown before the method
            // returns its task would instead come out of Invoke wrapped in
            // TargetInvocationException.
            return await task;
        }

        /// <summary>
        /// Same reflection pattern for the segment method, which is only awaited and has no result
        /// read.
        /// </summary>
        private async Task InvokeGenerateAudioSegmentAsync(
            string apiKey, string ssml, string voiceId, string outPath, string modelId, float stability,
            float similarity, float style, float speed, bool useSpeakerBoost, IWebProxy? proxy)
        {
            var method = typeof(TextToSpeechService).GetMethod("GenerateAudioSegmentAsync", BindingFlags.NonPublic | BindingFlags.Instance);
            // Cast to the plain Task, so callers can only see whether the segment method completes
            // or throws.
            var task = (Task)method!.Invoke(_service, new object?[] {
                apiKey, ssml, voiceId, outPath, modelId, stability, similarity, style, speed, useSpeakerBoost, proxy
            })!;
            await task;
        }
    }
}
