/*
 * Checks ElevenLabsClient against faked HTTP responses instead of the live service. The
 * constructor builds an HttpClient over a mocked HttpMessageHandler and writes it into the
 * client's private static _httpClient field by reflection, so requests the client sends through
 * that field reach the mock. Each test picks a status and body, calls one client method, and
 * asserts on the returned value or on the exception thrown. Requests that the client sends through
 * clients of its own (generation, proxy test) reach the speech-API stand-in that TTS_API_URL
 * names, with a key from the stand-in's key history. The voice-list tests also
 * read and write real cache files under the local application data folder, so they share that
 * state with one another.
 */
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.Json;
using Moq;
using Moq.Protected;
using NAudio.Wave;
using TTSElevenlabs.Exceptions;
using TTSElevenlabs.Models;
using TTSElevenlabs.Services;
using Xunit;

namespace TTSElevenlabs.Tests;

public class ElevenLabsClientTests : IDisposable
{
    private readonly Mock<HttpMessageHandler> _httpMessageHandlerMock;
    private readonly HttpClient _httpClient;
    private readonly ElevenLabsClient _client;
    private readonly Mock<Mp3FileReader> _mp3FileReaderMock;
    private readonly HttpClient _sharedClient;

    public void Dispose() => typeof(ElevenLabsClient).GetField("_httpClient", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, _sharedClient);

    private static async Task<string> StandInKey() => (await TestSetup.StandInHistory())[0].ApiKey;

    public ElevenLabsClientTests()
    {
        // MockBehavior.Default is loose, so a SendAsync call that no setup matches does not make
        // Moq throw.
        _httpMessageHandlerMock = new Mock<HttpMessageHandler>(MockBehavior.Default);
        _httpClient = new HttpClient(_httpMessageHandlerMock.Object)
        {
            BaseAddress = new Uri(Environment.GetEnvironmentVariable("TTS_API_URL")),
            Timeout = TimeSpan.FromSeconds(30)
        };
        // The field is static, so replacing it affects every ElevenLabsClient in the process;
        // xUnit builds a new test-class instance per test, so each test installs a fresh
        // HttpClient and mock first. If the field stops existing as a static non-public field,
        // GetField returns null and the ! leads to a NullReferenceException on the next line,
        // failing every test here.
        FieldInfo? httpClientField = typeof(ElevenLabsClient).GetField("_httpClient", BindingFlags.Static | BindingFlags.NonPublic);
        _sharedClient = (HttpClient)httpClientField!.GetValue(null);
        httpClientField.SetValue(null, _httpClient);
        _mp3FileReaderMock = new Mock<Mp3FileReader>(MockBehavior.Default);
        _mp3FileReaderMock.SetupGet(r => r.TotalTime).Returns(TimeSpan.FromSeconds(1));
        _client = new ElevenLabsClient();
    }

    /// <summary>
    /// Matches any request and token and hands back the same response object each time, so a method
    /// that sends several requests sees the same status for all of them. Calling it again adds a
    /// newer setup, which Moq prefers over older matching ones.
    /// </summary>
    private void SetupAnyResponse(HttpResponseMessage response)
    {
        _httpMessageHandlerMock.Protected()
            .Setup<Task<HttpResponseMessage>>("SendAsync", ItExpr.IsAny<HttpRequestMessage>(), ItExpr.IsAny<CancellationToken>())
            .ReturnsAsync(response);
    }

    /// <summary>
    /// One voice with id voice_123, used both as cache file contents and as a fake server reply;
    /// the voice tests check that this id comes back first.
    /// </summary>
    private static string CreateVoiceListJson()
    {
        var wrapper = new VoiceListWrapper
        {
            Voices = new List<Voice> { new Voice { VoiceId = "voice_123", Name = "Voice1" } }
        };
        return JsonSerializer.Serialize(wrapper);
    }

    /// <summary>
    /// Points into the real per-user folder rather than a temp directory, so a file written here
    /// survives if a test fails before its File.Delete runs.
    /// </summary>
    private static string GetCacheFilePath(string fileName)
    {
        return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Programs", "System_Voice", fileName);
    }

    [Fact]
    public async Task GenerateMp3Async_Success_GeneratesMp3()
    {
        var apiKey = await StandInKey();
        var voiceId = "stubVoiceAdam01";
        var ssml = "<speak>Hello, world!</speak>";
        // The GUID keeps tests and runs from writing to the same temp file.
        var outputPath = Path.Combine(Path.GetTempPath(), $"test_{Guid.NewGuid()}.mp3");
        IWebProxy? proxy = null;
        float stability = 0.5f;
        float similarity = 0.75f;
        float style = 0f;
        float speed = 1f;
        var modelId = "eleven_turbo_v2_5";
        bool useSpeakerBoost = true;
        // The faked quota answer lets the request through; the stand-in speaks the text, and the
        // test checks the returned true and that a file exists at outputPath.
        SetupAnyResponse(new HttpResponseMessage
        {
            StatusCode = HttpStatusCode.OK,
            Content = new StringContent("{\"character_limit\":10000,\"character_count\":0,\"next_character_count_reset_unix\":0}")
        });

        var result = await _client.GenerateMp3Async(apiKey, voiceId, ssml, outputPath, proxy, stability, similarity, style, modelId, useSpeakerBoost, speed);

        Assert.True(result);
        Assert.True(File.Exists(outputPath));
        // Runs only when both asserts pass; a failure leaves the temp file behind.
        File.Delete(outputPath);
    }

    [Fact]
    public async Task GenerateMp3Async_HttpError_ThrowsElevenLabsException()
    {
        var apiKey = "sk_123";
        var voiceId = "voice_123";
        var ssml = "<speak>Hello, world!</speak>";
        var outputPath = Path.Combine(Path.GetTempPath(), $"test_{Guid.NewGuid()}.mp3");
        IWebProxy? proxy = null;
        float stability = 0.5f;
        float similarity = 0.75f;
        float style = 0f;
        float speed = 1f;
        var modelId = "eleven_turbo_v2_5";
        bool useSpeakerBoost = true;
        SetupAnyResponse(new HttpResponseMessage
        {
            StatusCode = HttpStatusCode.BadRequest,
            Content = new StringContent("Bad request", Encoding.UTF8, "application/json")
        });

        var exception = await Assert.ThrowsAsync<ElevenLabsException>(() =>
            _client.GenerateMp3Async(apiKey, voiceId, ssml, outputPath, proxy, stability, similarity, style, modelId, useSpeakerBoost, speed));

        // The quota request, sent first through the shared client, gets the 400. Passes only if
        // the message includes the enum name BadRequest, not just the numeric status.
        Assert.Contains("Failed to get remaining characters: BadRequest", exception.Message);
    }

    [Fact]
    public async Task GenerateMp3Async_RateLimit_RetriesAndThrows()
    {
        var apiKey = "sk_123";
        var voiceId = "voice_123";
        var ssml = "<speak>Hello, world!</speak>";
        var outputPath = Path.Combine(Path.GetTempPath(), $"test_{Guid.NewGuid()}.mp3");
        IWebProxy? proxy = null;
        float stability = 0.5f;
        float similarity = 0.75f;
        float style = 0f;
        float speed = 1f;
        var modelId = "eleven_turbo_v2_5";
        bool useSpeakerBoost = true;
        SetupAnyResponse(new HttpResponseMessage
        {
            StatusCode = (HttpStatusCode)429,
            Content = new StringContent("Rate limit exceeded", Encoding.UTF8, "application/json")
        });

        // Every request, including any repeat, gets the same 429, so the call can end only by
        // throwing. The asserted text is also the response body's text, so the assert passes
        // whether the message quotes the body or uses those words itself.
        var exception = await Assert.ThrowsAsync<ElevenLabsException>(() =>
            _client.GenerateMp3Async(apiKey, voiceId, ssml, outputPath, proxy, stability, similarity, style, modelId, useSpeakerBoost, speed));

        Assert.Contains("Rate limit exceeded", exception.Message);
    }

    [Fact]
    public async Task GenerateMp3Async_EmptyApiKey_ThrowsElevenLabsException()
    {
        // No response is set up here. The argument check runs before the try, so the empty key
        // arrives unwrapped as ArgumentNullException naming apiKey.
        var apiKey = "";
        var voiceId = "voice_123";
        var ssml = "<speak>Hello, world!</speak>";
        var outputPath = Path.Combine(Path.GetTempPath(), $"test_{Guid.NewGuid()}.mp3");
        IWebProxy? proxy = null;
        float stability = 0.5f;
        float similarity = 0.75f;
        float style = 0f;
        float speed = 1f;
        var modelId = "eleven_turbo_v2_5";
        bool useSpeakerBoost = true;

        var exception = await Assert.ThrowsAsync<ArgumentNullException>(() =>
            _client.GenerateMp3Async(apiKey, voiceId, ssml, outputPath, proxy, stability, similarity, style, modelId, useSpeakerBoost, speed));

        Assert.Equal("apiKey", exception.ParamName);
    }

    [Fact]
    public async Task GenerateMp3Async_EmptyStream_ThrowsElevenLabsException()
    {
        var apiKey = "sk_123";
        var voiceId = "voice_123";
        var ssml = "<speak>Hello, world!</speak>";
        var outputPath = Path.Combine(Path.GetTempPath(), $"test_{Guid.NewGuid()}.mp3");
        IWebProxy? proxy = null;
        float stability = 0.5f;
        float similarity = 0.75f;
        float style = 0f;
        float speed = 1f;
        var modelId = "eleven_turbo_v2_5";
        bool useSpeakerBoost = true;
        // A 200 with a zero-length body must fail instead of producing an empty MP3; the quota
        // request, sent first, already fails on it.
        SetupAnyResponse(new HttpResponseMessage
        {
            StatusCode = HttpStatusCode.OK,
            Content = new ByteArrayContent(Array.Empty<byte>())
        });

        var exception = await Assert.ThrowsAsync<ElevenLabsException>(() =>
            _client.GenerateMp3Async(apiKey, voiceId, ssml, outputPath, proxy, stability, similarity, style, modelId, useSpeakerBoost, speed));

        Assert.Contains("Failed to get remaining characters", exception.Message);
    }

    [Fact]
    public async Task GetRemainingCharactersAsync_Success_ReturnsQuota()
    {
        var apiKey = "sk_123";
        // Snake_case property names serialize verbatim, giving the keys the client reads.
        // Remaining is limit minus count: 10000 - 2000 = 8000, and the reset value must come back
        // unchanged as the second tuple element.
        var subscription = new { character_limit = 10000, character_count = 2000, next_character_count_reset_unix = 1625097600L };
        var json = JsonSerializer.Serialize(subscription);
        SetupAnyResponse(new HttpResponseMessage
        {
            StatusCode = HttpStatusCode.OK,
            Content = new StringContent(json, Encoding.UTF8, "application/json")
        });

        var (remainingCharacters, resetTimestamp) = await _client.GetRemainingCharactersAsync(apiKey);

        Assert.Equal(8000, remainingCharacters);
        Assert.Equal(1625097600L, resetTimestamp);
    }

    [Fact]
    public async Task GetRemainingCharactersAsync_HttpError_ThrowsElevenLabsException()
    {
        var apiKey = "sk_123";
        SetupAnyResponse(new HttpResponseMessage
        {
            StatusCode = HttpStatusCode.Unauthorized,
            Content = new StringContent("Unauthorized", Encoding.UTF8, "application/json")
        });

        var exception = await Assert.ThrowsAsync<ElevenLabsException>(() => _client.GetRemainingCharactersAsync(apiKey));

        Assert.Contains("Failed to get remaining characters: Unauthorized", exception.Message);
    }

    [Fact]
    public async Task GetRemainingCharactersAsync_InvalidJson_ThrowsElevenLabsException()
    {
        var apiKey = "sk_123";
        SetupAnyResponse(new HttpResponseMessage
        {
            StatusCode = HttpStatusCode.OK,
            Content = new StringContent("Invalid JSON", Encoding.UTF8, "application/json")
        });

        var exception = await Assert.ThrowsAsync<ElevenLabsException>(() => _client.GetRemainingCharactersAsync(apiKey));

        Assert.IsAssignableFrom<JsonException>(exception.InnerException);
    }

    [Fact]
    public async Task GetVoicesAsync_CacheExists_ReturnsVoicesFromCache()
    {
        var json = CreateVoiceListJson();
        // No lastmodified file and no response setup, so the list must come from this file;
        // deleting it afterwards matters to the tests that expect no cache.
        var voiceListFile = GetCacheFilePath("voice_list.json");
        Directory.CreateDirectory(Path.GetDirectoryName(voiceListFile)!);
        await File.WriteAllTextAsync(voiceListFile, json);

        var voices = await _client.GetVoicesAsync();

        Assert.NotEmpty(voices);
        Assert.Equal("voice_123", voices[0].VoiceId);
        File.Delete(voiceListFile);
    }

    [Fact]
    public async Task GetVoicesAsync_NoCache_FetchesFromServer()
    {
        var json = CreateVoiceListJson();
        // Two setups split by HTTP method: a HEAD gets an empty 200 and a GET gets the voice list
        // JSON. This test clears no cache file first, so it relies on voice_list.json being absent
        // when it starts; it deletes the one the download writes.
        _httpMessageHandlerMock.Protected()
            .Setup<Task<HttpResponseMessage>>("SendAsync", ItExpr.Is<HttpRequestMessage>(req => req.Method == HttpMethod.Head), ItExpr.IsAny<CancellationToken>())
            .ReturnsAsync(new HttpResponseMessage
            {
                StatusCode = HttpStatusCode.OK,
                Content = new StringContent("")
            });
        _httpMessageHandlerMock.Protected()
            .Setup<Task<HttpResponseMessage>>("SendAsync", ItExpr.Is<HttpRequestMessage>(req => req.Method == HttpMethod.Get), ItExpr.IsAny<CancellationToken>())
            .ReturnsAsync(new HttpResponseMessage
            {
                StatusCode = HttpStatusCode.OK,
                Content = new StringContent(json, Encoding.UTF8, "application/json")
            });

        var voices = await _client.GetVoicesAsync();

        Assert.NotEmpty(voices);
        Assert.Equal("voice_123", voices[0].VoiceId);
        File.Delete(GetCacheFilePath("voice_list.json"));
    }

    [Fact]
    public async Task GetVoicesAsync_ServerNotModified_ReturnsVoicesFromCache()
    {
        var json = CreateVoiceListJson();
        var voiceListFile = GetCacheFilePath("voice_list.json");
        var lastModifiedFile = GetCacheFilePath("voice_list.lastmodified");
        Directory.CreateDirectory(Path.GetDirectoryName(voiceListFile)!);
        await File.WriteAllTextAsync(voiceListFile, json);
        // An HTTP-date string stored beside the cached list; with the HEAD reply being 304
        // NotModified, the asserted voices must be the cached ones.
        await File.WriteAllTextAsync(lastModifiedFile, "Wed, 21 Oct 2020 07:28:00 GMT");
        _httpMessageHandlerMock.Protected()
            .Setup<Task<HttpResponseMessage>>("SendAsync", ItExpr.Is<HttpRequestMessage>(req => req.Method == HttpMethod.Head), ItExpr.IsAny<CancellationToken>())
            .ReturnsAsync(new HttpResponseMessage
            {
                StatusCode = HttpStatusCode.NotModified,
                Content = new StringContent("")
            });

        var voices = await _client.GetVoicesAsync();

        Assert.NotEmpty(voices);
        Assert.Equal("voice_123", voices[0].VoiceId);
        File.Delete(voiceListFile);
        File.Delete(lastModifiedFile);
    }

    [Fact]
    public async Task GetVoicesAsync_ServerError_FallsBackToLocal()
    {
        var json = CreateVoiceListJson();
        var voiceListFile = GetCacheFilePath("voice_list.json");
        Directory.CreateDirectory(Path.GetDirectoryName(voiceListFile)!);
        await File.WriteAllTextAsync(voiceListFile, json);
        // Every request gets 503, so with a cache file present the client must fall back to it
        // rather than throw.
        SetupAnyResponse(new HttpResponseMessage
        {
            StatusCode = HttpStatusCode.ServiceUnavailable,
            Content = new StringContent("Service unavailable", Encoding.UTF8, "application/json")
        });

        var voices = await _client.GetVoicesAsync();

        Assert.NotEmpty(voices);
        Assert.Equal("voice_123", voices[0].VoiceId);
        File.Delete(voiceListFile);
    }

    [Fact]
    public async Task GetVoicesAsync_NoCacheNoServer_ReturnsEmptyList()
    {
        // With 503 everywhere and no cache, an empty list is expected, not an exception; a
        // voice_list.json left in the cache folder by an earlier run would make this fail.
        SetupAnyResponse(new HttpResponseMessage
        {
            StatusCode = HttpStatusCode.ServiceUnavailable,
            Content = new StringContent("Service unavailable", Encoding.UTF8, "application/json")
        });

        var voices = await _client.GetVoicesAsync();

        Assert.Empty(voices);
    }

    [Fact]
    public async Task TestProxyAsync_Success_ReturnsTrue()
    {
        var apiKey = await StandInKey();
        // No proxy: the check's own client reaches the stand-in directly and gets a 2xx.
        IWebProxy proxy = null;
        SetupAnyResponse(new HttpResponseMessage
        {
            StatusCode = HttpStatusCode.OK,
            Content = new StringContent("{}", Encoding.UTF8, "application/json")
        });

        var result = await _client.TestProxyAsync(apiKey, proxy);

        Assert.True(result);
    }

    [Fact]
    public async Task TestProxyAsync_Failure_ReturnsFalse()
    {
        var apiKey = "sk_123";
        IWebProxy proxy = new WebProxy("127.0.0.1", 9);
        SetupAnyResponse(new HttpResponseMessage
        {
            StatusCode = HttpStatusCode.Unauthorized,
            Content = new StringContent("Unauthorized", Encoding.UTF8, "application/json")
        });

        // The check sends through a client of its own, so the unreachable loopback proxy, not the
        // 401, makes it return false instead of throwing.
        var result = await _client.TestProxyAsync(apiKey, proxy);

        Assert.False(result);
    }

    [Fact]
    public async Task TestProxyAsync_EmptyApiKey_ThrowsElevenLabsException()
    {
        var apiKey = "";
        IWebProxy proxy = new WebProxy("example.com", 8080);

        // Unlike GenerateMp3Async, an empty key gives ElevenLabsException with this exact message.
        var exception = await Assert.ThrowsAsync<ElevenLabsException>(() => _client.TestProxyAsync(apiKey, proxy));

        Assert.Equal("API key cannot be empty.", exception.Message);
    }

    [Fact]
    public async Task DeleteVoiceAsync_Success_ReturnsTrue()
    {
        var apiKey = "sk_123";
        var voiceId = "voice_123";
        SetupAnyResponse(new HttpResponseMessage
        {
            StatusCode = HttpStatusCode.OK,
            Content = new StringContent("{}", Encoding.UTF8, "application/json")
        });

        var result = await _client.DeleteVoiceAsync(apiKey, voiceId);

        Assert.True(result);
    }

    [Fact]
    public async Task DeleteVoiceAsync_VoiceNotExists_ReturnsTrue()
    {
        var apiKey = "sk_123";
        var voiceId = "voice_123";
        SetupAnyResponse(new HttpResponseMessage
        {
            StatusCode = HttpStatusCode.NotFound,
            Content = new StringContent("{\"status\":\"voice_does_not_exist\"}", Encoding.UTF8, "application/json")
        });

        var result = await _client.DeleteVoiceAsync(apiKey, voiceId);

        Assert.True(result);
    }

    [Fact]
    public async Task DeleteVoiceAsync_HttpError_ThrowsElevenLabsException()
    {
        var apiKey = "sk_123";
        var voiceId = "voice_123";
        SetupAnyResponse(new HttpResponseMessage
        {
            StatusCode = HttpStatusCode.Unauthorized,
            Content = new StringContent("Unauthorized", Encoding.UTF8, "application/json")
        });

        // A 401 is not treated like the not-found case; it must surface as an exception naming the
        // status.
        var exception = await Assert.ThrowsAsync<ElevenLabsException>(() => _client.DeleteVoiceAsync(apiKey, voiceId));

        Assert.Contains("Failed to delete voice: Unauthorized", exception.Message);
    }
}
