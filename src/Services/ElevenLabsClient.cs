/*
 * Wraps the remote speech API and a remote voice catalogue. The constructor makes sure a per-user
 * data folder and a voice-list file exist. That lets GetVoicesAsync fall back to the local copy
 * when the server reports no change, fails three downloads or throws. GenerateMp3Async first asks
 * GetRemainingCharactersAsync for the quota. It then posts the text through a per-attempt client
 * that carries the caller's proxy, writes the reply to disk and reopens it with NAudio to check it
 * plays. The quota and delete calls share one static HttpClient, while TestProxyAsync builds its
 * own client from that one's settings.
 */
using System;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.IO;
using System.Net.Http;
using System.Net;
using System.Threading.Tasks;
using System.Collections.Generic;
using TTSElevenlabs.Models;
using TTSElevenlabs.Exceptions;
using NAudio.Wave;

namespace TTSElevenlabs.Services
{
    /// <summary>
    /// Holds no resources of its own to release; the shared HttpClient is static and lives for the
    /// whole process.
    /// </summary>
    public class ElevenLabsClient : IDisposable
    {
        /// <summary>
        /// Static, so every instance shares one connection pool. The 30-second timeout governs the
        /// catalogue, quota and delete calls, while generation uses its own 600-second client.
        /// </summary>
        private static readonly string ApiBaseUrl = Environment.GetEnvironmentVariable("TTS_API_URL") ?? "https://api.elevenlabs.io/v1/";
        private static readonly HttpClient _httpClient = new HttpClient { BaseAddress = new Uri(ApiBaseUrl), Timeout = TimeSpan.FromSeconds(30) };
        private readonly string voiceListFile;
        /// <summary>
        /// Holds the Last-Modified value of the last successful catalogue download in RFC 1123
        /// form, sent back as If-Modified-Since on the next HEAD check.
        /// </summary>
        private readonly string voiceListLastModifiedFile;
        private static readonly string VoiceListUrl = Environment.GetEnvironmentVariable("TTS_VOICE_LIST_URL") ?? "https://voices.example/tts/voice_list.json";
        /// <summary>
        /// Camel-case naming, indented output and nulls skipped on write. The generation body's
        /// snake_case names already start lower-case, so the policy leaves them as written.
        /// </summary>
        private readonly JsonSerializerOptions jsonOptions;
        private bool _disposed;

        public ElevenLabsClient()
        {
            // Resolves to Programs\System_Voice under the current user's local application data
            // folder.
            string baseDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Programs", "System_Voice");
            // Any failure creating the folder or seeding the file is logged and rethrown as
            // ElevenLabsException, so no client is built without its data folder.
            try
            {
                if (!Directory.Exists(baseDir))
                {
                    Directory.CreateDirectory(baseDir);
                }
                voiceListFile = Path.Combine(baseDir, "voice_list.json");
                voiceListLastModifiedFile = Path.Combine(baseDir, "voice_list.lastmodified");
                // Seeds an empty voice list so later reads find a file even before the first
                // successful download.
                if (!File.Exists(voiceListFile))
                {
                    string jsonString = JsonSerializer.Serialize(new VoiceListWrapper { Voices = new List<Voice>() }, jsonOptions);
                    File.WriteAllText(voiceListFile, jsonString);
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"Không tạo được thư mục System_Voice hoặc file voice_list.json tại {baseDir}: {ex.Message}");
                throw new ElevenLabsException($"Không khởi tạo được ElevenLabsClient: Không thể tạo thư mục System_Voice hoặc file voice_list.json. {ex.Message}", ex);
            }
            jsonOptions = new JsonSerializerOptions
            {
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
                WriteIndented = true,
                DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull
            };
        }

        /// <summary>
        /// Returns the catalogue and never throws. It prefers the server copy, and every failure
        /// path ends in FallbackToLocalVoiceList, which itself returns an empty list on error. A
        /// HEAD request with If-Modified-Since decides whether a full download is needed.
        /// </summary>
        public virtual async Task<List<Voice>> GetVoicesAsync()
        {
            List<Voice> voices = new List<Voice>();
            try
            {
                // Stays null on the first run, when no timestamp file exists yet, so the HEAD
                // request goes out unconditional.
                string lastModified = null;
                if (File.Exists(voiceListLastModifiedFile))
                {
                    lastModified = await File.ReadAllTextAsync(voiceListLastModifiedFile);
                }

                using (var headRequest = new HttpRequestMessage(HttpMethod.Head, VoiceListUrl))
                {
                    if (!string.IsNullOrEmpty(lastModified))
                    {
                        headRequest.Headers.Add("If-Modified-Since", lastModified);
                    }

                    // Only 304 Not Modified short-circuits to the cached file; any other status,
                    // even an error, moves on to the full GET.
                    using HttpResponseMessage headResponse = await _httpClient.SendAsync(headRequest);
                    if (headResponse.StatusCode == HttpStatusCode.NotModified)
                    {
                        voices = await FallbackToLocalVoiceList();
                        return voices;
                    }

                    // Up to three GET attempts, one second apart. A non-success status and a
                    // thrown exception each count as one attempt, so three failures in a row leave
                    // retryCount at 3 and drop to the local file.
                    int retryCount = 0;
                    const int maxRetries = 3;
                    HttpResponseMessage fullResponse = null;
                    while (retryCount < maxRetries)
                    {
                        try
                        {
                            fullResponse = await _httpClient.GetAsync(VoiceListUrl);
                            if (!fullResponse.IsSuccessStatusCode)
                            {
                                Logger.Warn($"Không tải được voice_list.json từ server. Mã trạng thái: {fullResponse.StatusCode}. Thử lại...");
                                retryCount++;
                                await Task.Delay(1000);
                                continue;
                            }
                            break;
                        }
                        catch (Exception ex)
                        {
                            Logger.Warn($"Lỗi tải voice_list.json từ server: {ex.Message}. Thử lại {retryCount + 1}/{maxRetries}.");
                            retryCount++;
                            await Task.Delay(1000);
                        }
                    }

                    if (retryCount >= maxRetries || fullResponse == null || !fullResponse.IsSuccessStatusCode)
                    {
                        Logger.Warn("Đã thử tối đa số lần hoặc lỗi server. Sử dụng file cục bộ.");
                        voices = await FallbackToLocalVoiceList();
                        Logger.Info($"Hoàn tất GetVoicesAsync. Trả về {voices.Count} voice.");
                        return voices;
                    }

                    // The raw server text is cached rather than a re-serialisation, so the local
                    // file holds exactly what was downloaded.
                    string json = await fullResponse.Content.ReadAsStringAsync();
                    // Malformed JSON throws here and ends in the outer catch, which serves the
                    // cached file instead.
                    VoiceListWrapper wrapper = JsonSerializer.Deserialize<VoiceListWrapper>(json, jsonOptions);
                    // A JSON null body or a missing voices array yields an empty list rather than
                    // null.
                    voices = wrapper?.Voices ?? new List<Voice>();
                    if (voices.Count == 0)
                    {
                        Logger.Warn("Server trả về danh sách voice rỗng.");
                    }
                    // Saving the cache is best effort: a write failure is logged but the freshly
                    // downloaded voices are still returned.
                    try
                    {
                        await File.WriteAllTextAsync(voiceListFile, json);
                        if (!File.Exists(voiceListFile))
                        {
                            Logger.Error("File " + voiceListFile + " không tồn tại sau khi lưu!");
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Warn("Không lưu được danh sách voice vào " + voiceListFile + ": " + ex.Message);
                    }
                    // Written only when the server sent Last-Modified; otherwise the old timestamp
                    // file stays and is reused on the next HEAD check.
                    var lastModifiedHeader = fullResponse.Content.Headers.LastModified;
                    if (lastModifiedHeader.HasValue)
                    {
                        try
                        {
                            // "R" gives the RFC 1123 GMT form that HTTP date headers use, so the
                            // stored text can be sent back unchanged.
                            await File.WriteAllTextAsync(voiceListLastModifiedFile, lastModifiedHeader.Value.ToString("R"));
                        }
                        catch (Exception ex)
                        {
                            Logger.Warn("Không lưu được Last-Modified vào " + voiceListLastModifiedFile + ": " + ex.Message);
                        }
                    }
                    return voices;
                }
            }
            catch (Exception ex)
            {
                // Catches failures of the HEAD request itself and of parsing the download.
                Logger.Error("Không tải được danh sách voice từ server: " + ex.Message);
                voices = await FallbackToLocalVoiceList();
                return voices;
            }
        }

        /// <summary>
        /// Reads the cached catalogue. A missing file, a read error or bad JSON all return an empty
        /// list, so callers never see null or an exception.
        /// </summary>
        private async Task<List<Voice>> FallbackToLocalVoiceList()
        {
            try
            {
                if (File.Exists(voiceListFile))
                {
                    string json = await File.ReadAllTextAsync(voiceListFile);
                    VoiceListWrapper wrapper = JsonSerializer.Deserialize<VoiceListWrapper>(json, jsonOptions);
                    var voices = wrapper?.Voices ?? new List<Voice>();
                    if (voices.Count == 0)
                    {
                        Logger.Warn("Danh sách voice cục bộ rỗng.");
                    }
                    return voices;
                }
                else
                {
                    Logger.Warn("File danh sách voice cục bộ " + voiceListFile + " không tồn tại.");
                    return new List<Voice>();
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Không tải được danh sách voice từ bộ nhớ cục bộ: " + ex.Message);
                return new List<Voice>();
            }
        }

        /// <summary>
        /// Writes an MP3 to outputPath and returns true. It returns false only when the API answers
        /// 404 for the voice; every other failure surfaces as ElevenLabsException. The argument
        /// checks run before the try, so they throw unwrapped; for example, speed 1.25 throws
        /// ArgumentException before any network call.
        /// </summary>
        public virtual async Task<bool> GenerateMp3Async(string apiKey, string voiceId, string ssml, string outputPath, IWebProxy proxy, float stability, float similarity, float style, string modelId, bool useSpeakerBoost = false, float speed = 1.0f)
        {
            // Validate inputs
            if (string.IsNullOrWhiteSpace(apiKey)) throw new ArgumentNullException(nameof(apiKey));
            if (string.IsNullOrWhiteSpace(voiceId)) throw new ArgumentNullException(nameof(voiceId));
            if (string.IsNullOrWhiteSpace(ssml)) throw new ArgumentNullException(nameof(ssml));
            if (string.IsNullOrWhiteSpace(outputPath)) throw new ArgumentNullException(nameof(outputPath));
            if (string.IsNullOrWhiteSpace(modelId)) throw new ArgumentNullException(nameof(modelId));
            if (speed < 0.5f || speed > 1.2f) throw new ArgumentException("Speed must be between 0.5 and 1.2.", nameof(speed));

            try
            {
                // Check remaining characters
                var (remainingChars, resetTime) = await GetRemainingCharactersAsync(apiKey);
                // The required count is the length of the text returned by
                // SsmlHelper.ExtractPlainText. For example, 4 remaining characters against a
                // 5-character result throws before any audio request.
                int requiredChars = SsmlHelper.ExtractPlainText(ssml).Length;
                if (remainingChars < requiredChars)
                {
                    // resetTime is Unix seconds; the DateTime taken from the zero-offset
                    // DateTimeOffset shows the UTC clock value.
                    var resetDateTime = DateTimeOffset.FromUnixTimeSeconds(resetTime).DateTime;
                    Logger.Error($"Not enough remaining characters. Remaining: {remainingChars}, Required: {requiredChars}, Reset on: {resetDateTime}");
                    throw new ElevenLabsException($"Not enough characters. You have {remainingChars} left, but need {requiredChars}. Quota resets on {resetDateTime}.");
                }

                var body = new
                {
                    text = ssml,
                    model_id = modelId,
                    voice_settings = new
                    {
                        stability = stability,
                        similarity_boost = similarity,
                        style = style,
                        use_speaker_boost = useSpeakerBoost,
                        speed = speed
                    }
                };
                // Serialised once outside the loop so every retry posts the same body.
                string requestJson = JsonSerializer.Serialize(body, jsonOptions);

                // Only HTTP 429 and timeouts are retried, up to three tries one second apart; any
                // other failure throws at once.
                int retryCount = 0;
                const int maxRetries = 3;
                while (retryCount < maxRetries)
                {
                    try
                    {
                        // A fresh request is built on each attempt because HttpClient refuses to
                        // send the same HttpRequestMessage twice.
                        var request = new HttpRequestMessage(HttpMethod.Post, $"text-to-speech/{voiceId}");
                        request.Headers.Add("xi-api-key", apiKey);
                        request.Headers.Add("Accept", "application/json");
                        request.Content = new StringContent(requestJson, Encoding.UTF8, "application/json");

                        // A new handler and client per attempt carry the caller's proxy, or none
                        // when proxy is null, with a 600-second timeout. All three objects are
                        // disposed when the attempt ends.
                        using (var handler = new HttpClientHandler { Proxy = proxy, UseProxy = proxy != null })
                        using (var client = new HttpClient(handler) { BaseAddress = new Uri(ApiBaseUrl), Timeout = TimeSpan.FromSeconds(600) })
                        using (HttpResponseMessage response = await client.SendAsync(request))
                        {
                            if (!response.IsSuccessStatusCode)
                            {
                                string errorContent = await response.Content.ReadAsStringAsync();
                                Logger.Error($"HTTP request failed: StatusCode={response.StatusCode}, ErrorContent={errorContent}");
                                // Reports a missing voice as false instead of an exception,
                                // leaving the caller to decide what to do.
                                if (response.StatusCode == HttpStatusCode.NotFound)
                                {
                                    Logger.Warn($"Voice with ID {voiceId} not found. It may have been deleted.");
                                    return false;
                                }
                                if (response.StatusCode == (HttpStatusCode)429)
                                {
                                    retryCount++;
                                    Logger.Warn($"Retry {retryCount}/{maxRetries} due to rate limit (HTTP 429)");
                                    if (retryCount >= maxRetries)
                                    {
                                        // Raised inside the attempt's try, so it passes through
                                        // the catch (Exception) below and then the outer catch,
                                        // arriving wrapped twice in ElevenLabsException.
                                        throw new ElevenLabsException($"Failed to generate MP3 at {outputPath} after {maxRetries} retries: Rate limit exceeded.");
                                    }
                                    await Task.Delay(1000);
                                    continue;
                                }
                                // The generic catch below turns this into ElevenLabsException
                                // without retrying.
                                throw new HttpRequestException($"Failed to generate MP3: {response.StatusCode}. Error: {errorContent}");
                            }

                            // MediaType drops parameters such as charset, so "application/json;
                            // charset=utf-8" still matches the JSON branch. JSON carries base64
                            // audio, audio/mpeg is streamed straight to disk, and anything else is
                            // an error.
                            string contentType = response.Content.Headers.ContentType?.MediaType;
                            if (contentType == "application/json")
                            {
                                string responseContent = await response.Content.ReadAsStringAsync();
                                // Parse JSON response
                                try
                                {
                                    using (JsonDocument doc = JsonDocument.Parse(responseContent))
                                    {
                                        JsonElement root = doc.RootElement;
                                        // Access the audio_base64 property directly
                                        root = root.GetProperty("audio_base64");
                                        string base64Data = root.GetString();
                                        
                                        if (string.IsNullOrEmpty(base64Data))
                                        {
                                            Logger.Error($"No audio_base64 data returned from API for voiceId: {voiceId}.");
                                            throw new ElevenLabsException($"No audio_base64 data returned from API for voiceId: {voiceId}.");
                                        }

                                        // Invalid base64 throws FormatException, which also
                                        // reaches the generic catch.
                                        byte[] audioData = Convert.FromBase64String(base64Data);
                                        if (audioData.Length == 0)
                                        {
                                            Logger.Error($"Base64 data is empty after decoding for {outputPath}.");
                                            throw new ElevenLabsException($"Base64 data is empty after decoding for {outputPath}.");
                                        }
                                        await File.WriteAllBytesAsync(outputPath, audioData);
                                    }
                                }
                                catch (JsonException ex)
                                {
                                    Logger.Error($"Failed to parse JSON response: {ex.Message}. Response content: {responseContent}");
                                    throw new ElevenLabsException($"Invalid JSON response from API: {ex.Message}", ex);
                                }
                            }
                            else if (contentType == "audio/mpeg")
                            {
                                // FileMode.Create overwrites any existing file at outputPath.
                                using (var stream = await response.Content.ReadAsStreamAsync())
                                using (var fileStream = new FileStream(outputPath, FileMode.Create, FileAccess.Write))
                                {
                                    await stream.CopyToAsync(fileStream);
                                }
                            }
                            else
                            {
                                string responseContent = await response.Content.ReadAsStringAsync();
                                Logger.Error($"Unexpected Content-Type: {contentType}. Response content: {responseContent}");
                                throw new ElevenLabsException($"Unexpected Content-Type: {contentType} from API.");
                            }

                            // Validate MP3 file
                            try
                            {
                                // Reopening the written file with NAudio checks that it parses as
                                // MP3. A zero duration or a parse error ends in
                                // ElevenLabsException, and the written file is left on disk.
                                using (var mp3Reader = new Mp3FileReader(outputPath))
                                {
                                    if (mp3Reader.TotalTime.TotalSeconds <= 0)
                                    {
                                        Logger.Error($"Generated MP3 file at {outputPath} is invalid or empty.");
                                        throw new ElevenLabsException($"Generated MP3 file at {outputPath} is invalid or empty.");
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Logger.Error($"Failed to validate MP3 file at {outputPath}: {ex.Message}");
                                throw new ElevenLabsException($"Failed to validate MP3 file at {outputPath}: {ex.Message}", ex);
                            }

                            return true;
                        }
                    }
                    catch (TaskCanceledException ex)
                    {
                        retryCount++;
                        Logger.Warn($"Retry {retryCount}/{maxRetries} due to timeout: {ex.Message}");
                        if (retryCount >= maxRetries)
                        {
                            throw new ElevenLabsException($"Failed to generate MP3 at {outputPath} after {maxRetries} retries: {ex.Message}", ex);
                        }
                        await Task.Delay(1000);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error($"Failed to generate MP3 at {outputPath}: {ex.Message}");
                        throw new ElevenLabsException($"Failed to generate MP3 at {outputPath}: {ex.Message}", ex);
                    }
                }
                Logger.Error($"Failed to generate MP3 at {outputPath}: Maximum retries reached.");
                throw new ElevenLabsException($"Failed to generate MP3 at {outputPath}: Maximum retries reached.");
            }
            catch (Exception ex)
            {
                Logger.Error($"Failed to generate MP3: {ex.Message}");
                throw new ElevenLabsException($"Failed to generate MP3: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Returns character_limit minus character_count, with the reset time in Unix seconds. For
        /// example, a limit of 10000 and a count of 9500 give 500. The result goes negative if
        /// usage exceeds the limit.
        /// </summary>
        public virtual async Task<(int remaining, long resetTime)> GetRemainingCharactersAsync(string apiKey)
        {
            if (string.IsNullOrEmpty(apiKey))
                throw new ElevenLabsException("API key cannot be empty.");

            try
            {
                // Sent on the shared client, so no caller proxy applies to this quota check, even
                // when GenerateMp3Async calls it.
                var request = new HttpRequestMessage(HttpMethod.Get, "user/subscription");
                request.Headers.Add("xi-api-key", apiKey);

                using HttpResponseMessage response = await _httpClient.SendAsync(request);
                if (!response.IsSuccessStatusCode)
                {
                    string errorContent = await response.Content.ReadAsStringAsync();
                    throw new ElevenLabsException($"Failed to get remaining characters: {response.StatusCode}. Error: {errorContent}");
                }

                string json = await response.Content.ReadAsStringAsync();
                using (JsonDocument doc = JsonDocument.Parse(json))
                {
                    JsonElement root = doc.RootElement;
                    // All three fields must be present. A missing one throws here, and a
                    // non-integer value throws at the GetInt32/GetInt64 calls below.
                    if (!root.TryGetProperty("character_limit", out JsonElement limitElement) ||
                        !root.TryGetProperty("character_count", out JsonElement countElement) ||
                        !root.TryGetProperty("next_character_count_reset_unix", out JsonElement resetElement))
                    {
                        throw new ElevenLabsException("Missing required fields in API response: character_limit, character_count, or next_character_count_reset_unix.");
                    }

                    int characterLimit = limitElement.GetInt32();
                    int characterCount = countElement.GetInt32();
                    long resetUnix = resetElement.GetInt64();
                    int remainingChars = characterLimit - characterCount;

                    return (remainingChars, resetUnix);
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"Failed to get remaining characters: {ex.Message}");
                throw new ElevenLabsException($"Failed to get remaining characters: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Sends an authenticated GET to the user endpoint through the given proxy, with the shared
        /// client's base address and timeout. It returns true on any 2xx and false on an error
        /// status or any exception; it throws only for an empty key.
        /// </summary>
        public virtual async Task<bool> TestProxyAsync(string apiKey, IWebProxy proxy)
        {
            if (string.IsNullOrEmpty(apiKey))
                throw new ElevenLabsException("API key cannot be empty.");

            try
            {
                using (var handler = new HttpClientHandler { Proxy = proxy, UseProxy = proxy != null })
                using (var proxyClient = new HttpClient(handler) { BaseAddress = _httpClient.BaseAddress, Timeout = _httpClient.Timeout })
                {
                    var request = new HttpRequestMessage(HttpMethod.Get, "user");
                    request.Headers.Add("xi-api-key", apiKey);

                    using HttpResponseMessage response = await proxyClient.SendAsync(request);
                    if (response.IsSuccessStatusCode)
                    {
                        Logger.Info("Proxy connect successful.");
                        return true;
                    }
                    Logger.Warn($"Proxy connect failed. Status: {response.StatusCode}");
                    return false;
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"Failed to test proxy: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// An error reply whose body contains the compact text "status":"voice_does_not_exist"
        /// counts as success, so deleting the same voice twice still returns true. A body with
        /// spaces around that colon would not match.
        /// </summary>
        public virtual async Task<bool> DeleteVoiceAsync(string apiKey, string voiceId)
        {
            if (string.IsNullOrEmpty(apiKey))
                throw new ElevenLabsException("API key cannot be empty.");
            if (string.IsNullOrEmpty(voiceId))
                throw new ElevenLabsException("Voice ID cannot be empty.");

            try
            {
                var request = new HttpRequestMessage(HttpMethod.Delete, $"voices/{voiceId}");
                request.Headers.Add("xi-api-key", apiKey);

                using HttpResponseMessage response = await _httpClient.SendAsync(request);
                if (!response.IsSuccessStatusCode)
                {
                    string errorContent = await response.Content.ReadAsStringAsync();
                    if (errorContent.Contains("\"status\":\"voice_does_not_exist\""))
                    {
                        return true;
                    }
                    Logger.Error($"Failed to delete voice. Status: {response.StatusCode}, Reason: {response.ReasonPhrase}, Details: {errorContent}");
                    throw new ElevenLabsException($"Failed to delete voice: {response.StatusCode}. Error: {errorContent}");
                }
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error($"Failed to delete voice with ID {voiceId}: {ex.Message}");
                throw new ElevenLabsException($"Failed to delete voice: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Only marks the instance disposed; nothing is released, and no other member reads the
        /// flag.
        /// </summary>
        public void Dispose()
        {
            if (!_disposed)
            {
                _disposed = true;
                GC.SuppressFinalize(this);
            }
        }
    }
}
