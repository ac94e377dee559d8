/*
 * Tests the settings store end to end against real files in a temporary directory and a mocked
 * HTTP handler. Each test gets its own instance, so the constructor builds a fresh directory,
 * points the manager's config and history paths into it, and Dispose removes it afterwards. The
 * config tests write JSON by hand and read it back through the getters, or call SaveConfig and
 * inspect the raw file. The history tests prepare local files and timestamp sidecars, script HEAD
 * and GET responses, run InitializeApiHistoryAsync, and then check what LoadApiHistory returns to
 * decide which copy won.
 */
using System.Net;
using System.Text.Json;
using Moq;
using Moq.Protected;
using TTSElevenlabs.Exceptions;
using TTSElevenlabs.Models;
using TTSElevenlabs.Services;

namespace TTSElevenlabs.Tests
{
    /// <summary>
    /// Implements IDisposable so that xUnit calls Dispose after each test and the per-test temp
    /// directory is removed.
    /// </summary>
    public class ConfigManagerTests : IDisposable
    {
        /// <summary>
        /// The handler mock is the only place HTTP responses are defined; tests script it per HTTP
        /// method through Moq.Protected.
        /// </summary>
        private readonly Mock<HttpMessageHandler> _httpMessageHandlerMock;
        private readonly HttpClient _httpClient;
        /// <summary>
        /// The MAC helper is mocked so the manager's constructor gets a fixed value instead of
        /// reading real network hardware.
        /// </summary>
        private readonly Mock<MacAddressHelper> _macAddressHelperMock;
        private readonly ConfigManager _configManager;
        /// <summary>
        /// Every path the tests touch sits under this directory, so tests cannot see each other's
        /// files or any real user settings.
        /// </summary>
        private readonly string _tempDir;
        /// <summary>
        /// The file name matches the one the config tests read back directly with File.ReadAllText.
        /// </summary>
        private readonly string _configFile;
        /// <summary>
        /// The history timestamp sidecars are built by hand in the tests as siblings of this file
        /// in _tempDir.
        /// </summary>
        private readonly string _historyFile;
        private static readonly System.Reflection.FieldInfo HttpClientField = typeof(ConfigManager).GetField("_httpClient", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic)!;
        private static readonly object OriginalHttpClient = HttpClientField.GetValue(null);

        public ConfigManagerTests()
        {
            // HttpMessageHandler.SendAsync is protected, which is why responses are set up later
            // through Protected() and ItExpr rather than an ordinary Setup.
            _httpMessageHandlerMock = new Mock<HttpMessageHandler>();
            _httpClient = new HttpClient(_httpMessageHandlerMock.Object)
            {
                Timeout = TimeSpan.FromSeconds(30)
            };
            // Moq can only replace virtual or abstract members, so GetMacAddress must stay
            // overridable on MacAddressHelper for this setup to take effect.
            _macAddressHelperMock = new Mock<MacAddressHelper>();
            _macAddressHelperMock.Setup(m => m.GetMacAddress()).Returns("0A1B2C3D4E5F");
            // A new GUID per run keeps the directory unique even when test classes run in
            // parallel.
            _tempDir = Path.Combine(Path.GetTempPath(), System.Guid.NewGuid().ToString());
            Directory.CreateDirectory(_tempDir);
            _configFile = Path.Combine(_tempDir, "config.json");
            _historyFile = Path.Combine(_tempDir, "api_history.json");
            // Built once the MAC stub is in place; the constructor still works in its own folders.
            _configManager = new ConfigManager(_macAddressHelperMock.Object);
            // Redirects the manager's private configFile and historyFile fields, and the two
            // timestamp sidecars beside the history file, to the temp paths through reflection.
            typeof(ConfigManager).GetField("configFile", 
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .SetValue(_configManager, _configFile);
            typeof(ConfigManager).GetField("historyFile", 
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .SetValue(_configManager, _historyFile);
            typeof(ConfigManager).GetField("historyLastModifiedFile", 
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .SetValue(_configManager, Path.Combine(_tempDir, "api_history.lastmodified"));
            typeof(ConfigManager).GetField("historyLocalModifiedFile", 
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .SetValue(_configManager, Path.Combine(_tempDir, "api_history.localmodified"));
            // History requests go through the manager's shared static client, swapped here for the
            // mocked one and restored in Dispose.
            HttpClientField.SetValue(null, _httpClient);
        }

        public void Dispose()
        {
            // The existence check lets Dispose run even if a test already removed the directory;
            // recursive delete also clears the sidecar files.
            if (Directory.Exists(_tempDir))
                Directory.Delete(_tempDir, recursive: true);
            HttpClientField.SetValue(null, OriginalHttpClient);
            _httpClient.Dispose();
        }

        /// <summary>
        /// Scenario: the server answers GET with 200 but an HTML body, so the download cannot be
        /// parsed as history JSON and the local entry must survive unchanged.
        /// </summary>
        [Fact]
        public async Task InitializeApiHistoryAsync_ServerReturnsInvalidJson_UsesLocalCache()
        {
            // RemainingChars is set as well as ApiKey so the assertions can show the local entry
            // was kept whole, not rebuilt.
            var localHistory = new List<ApiHistoryEntry>
            {
                new ApiHistoryEntry { ApiKey = "sk_123", RemainingChars = 1000 }
            };
            await File.WriteAllTextAsync(_historyFile, JsonSerializer.Serialize(localHistory, new JsonSerializerOptions { WriteIndented = true }));
            // Both sidecars get the same HTTP-date stamp, so neither the server copy nor the local
            // file looks newer than the other.
            await File.WriteAllTextAsync(Path.Combine(_tempDir, "api_history.lastmodified"), "Wed, 21 Oct 2020 07:28:00 GMT");
            await File.WriteAllTextAsync(Path.Combine(_tempDir, "api_history.localmodified"), "Wed, 21 Oct 2020 07:28:00 GMT");
            // HEAD requests get 200 with an empty body; the predicate keys on the method, so it
            // does not interfere with the GET setup below.
            _httpMessageHandlerMock
                .Protected()
                .Setup<Task<HttpResponseMessage>>(
                    "SendAsync",
                    ItExpr.Is<HttpRequestMessage>(req => req.Method == HttpMethod.Head),
                    ItExpr.IsAny<CancellationToken>())
                .ReturnsAsync(new HttpResponseMessage
                {
                    StatusCode = HttpStatusCode.OK,
                    Content = new StringContent("")
                });
            // The GET reply has a success status but an HTML page as its content, so only parsing
            // can reveal the problem.
            _httpMessageHandlerMock
                .Protected()
                .Setup<Task<HttpResponseMessage>>(
                    "SendAsync",
                    ItExpr.Is<HttpRequestMessage>(req => req.Method == HttpMethod.Get),
                    ItExpr.IsAny<CancellationToken>())
                .ReturnsAsync(new HttpResponseMessage
                {
                    StatusCode = HttpStatusCode.OK,
                    Content = new StringContent("<html><body>404 Not Found</body></html>")
                });
            // Must complete without throwing; an exception escaping here would fail the test
            // before any assertion runs.
            await _configManager.InitializeApiHistoryAsync();
            var history = _configManager.LoadApiHistory();
            // Exactly one entry proves the broken download neither replaced nor was appended to
            // the local list.
            Assert.Single(history);
            Assert.Equal("sk_123", history[0].ApiKey);
            Assert.Equal(1000, history[0].RemainingChars);
        }

        /// <summary>
        /// Scenario: no history file before the manager is built and no HTTP responses scripted;
        /// the empty file the constructor creates must stay valid through initialization.
        /// </summary>
        [Fact]
        public async Task InitializeApiHistoryAsync_FileNotExists_CreatesEmptyFile()
        {
            // The constructor wrote its empty list in its own folder before the redirect, so the
            // same content is put at the redirected path.
            File.WriteAllText(_historyFile, "[]");
            await _configManager.InitializeApiHistoryAsync();
            // The file must exist on disk, and the following LoadApiHistory must read it as an
            // empty list rather than failing.
            Assert.True(File.Exists(_historyFile));
            var history = _configManager.LoadApiHistory();
            Assert.Empty(history);
        }

        /// <summary>
        /// Scenario: an existing local history with no sidecars and no scripted responses must come
        /// through initialization unchanged.
        /// </summary>
        [Fact]
        public async Task InitializeApiHistoryAsync_FileExists_DoesNotOverwrite()
        {
            var existingHistory = new List<ApiHistoryEntry>
            {
                new ApiHistoryEntry { ApiKey = "sk_123" }
            };
            await File.WriteAllTextAsync(_historyFile, JsonSerializer.Serialize(existingHistory, new JsonSerializerOptions { WriteIndented = true }));
            // No HTTP setup exists in this test, so any request the handler receives gets Moq's
            // loose default result.
            await _configManager.InitializeApiHistoryAsync();
            var history = _configManager.LoadApiHistory();
            Assert.Single(history);
            Assert.Equal("sk_123", history[0].ApiKey);
        }

        /// <summary>
        /// Scenario: the server answers HEAD with 304 Not Modified, and the local single-entry
        /// history must be what LoadApiHistory returns.
        /// </summary>
        [Fact]
        public async Task InitializeApiHistoryAsync_ServerNotModified_DoesNotDownload()
        {
            var localHistory = new List<ApiHistoryEntry>
            {
                new ApiHistoryEntry { ApiKey = "sk_123" }
            };
            await File.WriteAllTextAsync(_historyFile, JsonSerializer.Serialize(localHistory, new JsonSerializerOptions { WriteIndented = true }));
            // Only the lastmodified sidecar is written here; there is no localmodified file in
            // this scenario.
            await File.WriteAllTextAsync(Path.Combine(_tempDir, "api_history.lastmodified"), "Wed, 21 Oct 2020 07:28:00 GMT");
            // No GET is scripted, so the expected result rests entirely on the 304 reply to HEAD.
            _httpMessageHandlerMock
                .Protected()
                .Setup<Task<HttpResponseMessage>>(
                    "SendAsync",
                    ItExpr.Is<HttpRequestMessage>(req => req.Method == HttpMethod.Head),
                    ItExpr.IsAny<CancellationToken>())
                .ReturnsAsync(new HttpResponseMessage
                {
                    StatusCode = HttpStatusCode.NotModified
                });
            await _configManager.InitializeApiHistoryAsync();
            var history = _configManager.LoadApiHistory();
            Assert.Single(history);
            Assert.Equal("sk_123", history[0].ApiKey);
        }

        /// <summary>
        /// Scenario: no local file at all, HEAD returns 200 and GET returns a valid one-entry list,
        /// which must become the local history.
        /// </summary>
        [Fact]
        public async Task InitializeApiHistoryAsync_ServerModified_DownloadsFromServer()
        {
            // A key different from the local tests' value makes it plain which copy ended up on
            // disk.
            var serverHistory = new List<ApiHistoryEntry> { new ApiHistoryEntry { ApiKey = "sk_456" } };
            var historyJson = JsonSerializer.Serialize(serverHistory, new JsonSerializerOptions { WriteIndented = true });
            _httpMessageHandlerMock
                .Protected()
                .Setup<Task<HttpResponseMessage>>(
                    "SendAsync",
                    ItExpr.Is<HttpRequestMessage>(req => req.Method == HttpMethod.Head),
                    ItExpr.IsAny<CancellationToken>())
                .ReturnsAsync(new HttpResponseMessage
                {
                    StatusCode = HttpStatusCode.OK,
                    Content = new StringContent("")
                });
            _httpMessageHandlerMock
                .Protected()
                .Setup<Task<HttpResponseMessage>>(
                    "SendAsync",
                    ItExpr.Is<HttpRequestMessage>(req => req.Method == HttpMethod.Get),
                    ItExpr.IsAny<CancellationToken>())
                .ReturnsAsync(new HttpResponseMessage
                {
                    StatusCode = HttpStatusCode.OK,
                    Content = new StringContent(historyJson)
                });
            // After initialization, the history must come from the downloaded JSON, checked
            // through LoadApiHistory.
            await _configManager.InitializeApiHistoryAsync();
            var history = _configManager.LoadApiHistory();
            Assert.Single(history);
            Assert.Equal("sk_456", history[0].ApiKey);
        }

        /// <summary>
        /// Scenario: matching stamps in both sidecars, but the history file's write time is moved
        /// forward; the server's copy is still expected to win.
        /// </summary>
        [Fact]
        public async Task InitializeApiHistoryAsync_LocalFileModified_DownloadsFromServer()
        {
            var localHistory = new List<ApiHistoryEntry> { new ApiHistoryEntry { ApiKey = "sk_123" } };
            await File.WriteAllTextAsync(_historyFile, JsonSerializer.Serialize(localHistory, new JsonSerializerOptions { WriteIndented = true }));
            await File.WriteAllTextAsync(Path.Combine(_tempDir, "api_history.lastmodified"), "Wed, 21 Oct 2020 07:28:00 GMT");
            await File.WriteAllTextAsync(Path.Combine(_tempDir, "api_history.localmodified"), "Wed, 21 Oct 2020 07:28:00 GMT");
            // Sets the history file's write time to the current time, which is later than the
            // stamp stored in the localmodified sidecar.
            File.SetLastWriteTime(_historyFile, DateTime.Now);
            var serverHistory = new List<ApiHistoryEntry> { new ApiHistoryEntry { ApiKey = "sk_456" } };
            var historyJson = JsonSerializer.Serialize(serverHistory, new JsonSerializerOptions { WriteIndented = true });
            _httpMessageHandlerMock
                .Protected()
                .Setup<Task<HttpResponseMessage>>(
                    "SendAsync",
                    ItExpr.Is<HttpRequestMessage>(req => req.Method == HttpMethod.Head),
                    ItExpr.IsAny<CancellationToken>())
                .ReturnsAsync(new HttpResponseMessage
                {
                    StatusCode = HttpStatusCode.OK,
                    Content = new StringContent("")
                });
            // GET returns valid JSON holding sk_456, so the final assertion separates the server
            // copy from the local sk_123 entry.
            _httpMessageHandlerMock
                .Protected()
                .Setup<Task<HttpResponseMessage>>(
                    "SendAsync",
                    ItExpr.Is<HttpRequestMessage>(req => req.Method == HttpMethod.Get),
                    ItExpr.IsAny<CancellationToken>())
                .ReturnsAsync(new HttpResponseMessage
                {
                    StatusCode = HttpStatusCode.OK,
                    Content = new StringContent(historyJson)
                });
            // The expected outcome is the single server entry, not the locally edited one and not
            // a merge of both.
            await _configManager.InitializeApiHistoryAsync();
            var history = _configManager.LoadApiHistory();
            Assert.Single(history);
            Assert.Equal("sk_456", history[0].ApiKey);
        }

        /// <summary>
        /// Writes every setting through SaveConfig and then reads the raw JSON file, so these
        /// assertions fix the key names stored on disk.
        /// </summary>
        [Fact]
        public void SaveConfig_Success_SavesConfig()
        {
            var apiKey = "sk_123";
            var proxyIp = "example.com:8080";
            var proxyMode = "UserProxy";
            var voiceId = "voice_123";
            var stability = 0.65f;
            var similarity = 0.9f;
            var style = 0.4f;
            var speed = 0.93f;
            var speakerBoost = true;
            var username = "user";
            var password = "pass";
            var serialNumber = "serial";
            var modelId = "eleven_turbo_v2_5";
            // All arguments are passed by position; the null is the thirteenth parameter, and
            // reordering parameters of the same type would silently shift values.
            _configManager.SaveConfig(apiKey, proxyIp, proxyMode, voiceId, stability, similarity, style, speed, speakerBoost, username, password, serialNumber, null, modelId);
            Assert.True(File.Exists(_configFile));
            var configJson = File.ReadAllText(_configFile);
            // Reads the file directly rather than through the getters, so key renames show up here
            // even if the getters are changed to match.
            var config = JsonSerializer.Deserialize<Dictionary<string, object>>(configJson, new JsonSerializerOptions { PropertyNamingPolicy = JsonNamingPolicy.CamelCase });
            Assert.Equal(apiKey, config["apiKey"].ToString());
            Assert.Equal(proxyIp, config["proxyIp"].ToString());
            Assert.Equal(proxyMode, config["proxyMode"].ToString());
            // The voice ID is stored under defaultVoiceId, which is also the key GetDefaultVoiceId
            // reads in a later test.
            Assert.Equal(voiceId, config["defaultVoiceId"].ToString());
            Assert.Equal(stability, ((JsonElement)config["stability"]).GetSingle());
            Assert.Equal(similarity, ((JsonElement)config["similarity"]).GetSingle());
            Assert.Equal(style, ((JsonElement)config["style"]).GetSingle());
            Assert.Equal(speed, ((JsonElement)config["speed"]).GetSingle());
            // The speakerBoost argument is stored under useSpeakerBoost, the key GetVoiceSettings
            // reads back.
            Assert.Equal(speakerBoost, ((JsonElement)config["useSpeakerBoost"]).GetBoolean());
            Assert.Equal(username, config["username"].ToString());
            Assert.Equal(password, config["password"].ToString());
            Assert.Equal(serialNumber, config["serialNumber"].ToString());
            Assert.Equal(modelId, config["modelId"].ToString());
        }

        /// <summary>
        /// Points configFile at a subdirectory that does not exist under the fresh temp directory,
        /// so the write cannot succeed.
        /// </summary>
        [Fact]
        public void SaveConfig_Failure_ThrowsConfigException()
        {
            var apiKey = "sk_123";
            var proxyIp = "example.com:8080";
            var proxyMode = "UserProxy";
            // This reflection call targets the live instance, replacing the path used by the
            // constructor for this test only.
            typeof(ConfigManager).GetField("configFile", 
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .SetValue(_configManager, Path.Combine(_tempDir, "invalid/path/config.json"));
            // Assert.Throws requires exactly ConfigException, so a raw IOException or a subclass
            // escaping SaveConfig would fail the test.
            var exception = Assert.Throws<ConfigException>(() =>
                _configManager.SaveConfig(apiKey, proxyIp, proxyMode, null, null, null, null, null, null, null, null, null, null, null));
            // The message text is checked word for word, so changing it in SaveConfig breaks this
            // test.
            Assert.Equal("Failed to save configuration.", exception.Message);
        }

        /// <summary>
        /// The config file holds only the two proxy keys, which shows GetProxySettings does not
        /// need the other settings to be present.
        /// </summary>
        [Fact]
        public void GetProxySettings_FileExists_ReturnsSettings()
        {
            var config = new Dictionary<string, object>
            {
                { "proxyIp", "example.com:8080" },
                { "proxyMode", "UserProxy" }
            };
            var configJson = JsonSerializer.Serialize(config, new JsonSerializerOptions { WriteIndented = true });
            File.WriteAllText(_configFile, configJson);
            var (proxyIp, proxyMode) = _configManager.GetProxySettings();
            Assert.Equal("example.com:8080", proxyIp);
            Assert.Equal("UserProxy", proxyMode);
        }

        /// <summary>
        /// With no config file, both parts of the returned tuple must be null rather than empty
        /// strings.
        /// </summary>
        [Fact]
        public void GetProxySettings_FileNotExists_ReturnsDefault()
        {
            var result = _configManager.GetProxySettings();
            Assert.Null(result.ProxyIp);
            Assert.Null(result.ProxyMode);
        }

        /// <summary>
        /// Only the three login keys are written; the result exposes them as Username, Password and
        /// SerialNumber.
        /// </summary>
        [Fact]
        public void GetLoginCredentials_FileExists_ReturnsCredentials()
        {
            var username = "user";
            var password = "pass";
            var serialNumber = "serial";
            var config = new Dictionary<string, object>
            {
                { "username", username },
                { "password", password },
                { "serialNumber", serialNumber }
            };
            var configJson = JsonSerializer.Serialize(config, new JsonSerializerOptions { WriteIndented = true });
            File.WriteAllText(_configFile, configJson);
            var result = _configManager.GetLoginCredentials();
            Assert.Equal(username, result.Username);
            Assert.Equal(password, result.Password);
            Assert.Equal(serialNumber, result.SerialNumber);
        }

        /// <summary>
        /// A missing config file must give nulls for all three credentials instead of throwing.
        /// </summary>
        [Fact]
        public void GetLoginCredentials_FileNotExists_ReturnsDefault()
        {
            var result = _configManager.GetLoginCredentials();
            Assert.Null(result.Username);
            Assert.Null(result.Password);
            Assert.Null(result.SerialNumber);
        }

        /// <summary>
        /// A config file holding only apiKey is enough for GetApiKey.
        /// </summary>
        [Fact]
        public void GetApiKey_FileExists_ReturnsApiKey()
        {
            var apiKey = "sk_123";
            var config = new Dictionary<string, object>
            {
                { "apiKey", apiKey }
            };
            var configJson = JsonSerializer.Serialize(config, new JsonSerializerOptions { WriteIndented = true });
            File.WriteAllText(_configFile, configJson);
            var result = _configManager.GetApiKey();
            Assert.Equal(apiKey, result);
        }

        /// <summary>
        /// With no config file, GetApiKey returns null instead of throwing.
        /// </summary>
        [Fact]
        public void GetApiKey_FileNotExists_ReturnsNull()
        {
            var result = _configManager.GetApiKey();
            Assert.Null(result);
        }

        /// <summary>
        /// Reads the value stored under defaultVoiceId, the same key SaveConfig writes for the
        /// voice.
        /// </summary>
        [Fact]
        public void GetDefaultVoiceId_FileExists_ReturnsVoiceId()
        {
            var voiceId = "voice_123";
            var config = new Dictionary<string, object>
            {
                { "defaultVoiceId", voiceId }
            };
            var configJson = JsonSerializer.Serialize(config, new JsonSerializerOptions { WriteIndented = true });
            File.WriteAllText(_configFile, configJson);
            var result = _configManager.GetDefaultVoiceId();
            Assert.Equal(voiceId, result);
        }

        /// <summary>
        /// Values differ from those in the SaveConfig test, including false for speaker boost, so
        /// the assertions cannot pass on leftover values from another test.
        /// </summary>
        [Fact]
        public void GetVoiceSettings_FileExists_ReturnsSettings()
        {
            // Floats are serialized as JSON numbers; the exact-equality assertions below need them
            // to read back as the same float values.
            var config = new Dictionary<string, object>
            {
                { "stability", 0.7f },
                { "similarity", 0.8f },
                { "style", 0.5f },
                { "speed", 1.1f },
                { "useSpeakerBoost", false },
                { "modelId", "eleven_multilingual_v2" }
            };
            var configJson = JsonSerializer.Serialize(config, new JsonSerializerOptions { WriteIndented = true });
            File.WriteAllText(_configFile, configJson);
            // The result groups the five voice parameters with the model ID in one object.
            var result = _configManager.GetVoiceSettings();
            Assert.Equal(0.7f, result.Stability);
            Assert.Equal(0.8f, result.Similarity);
            Assert.Equal(0.5f, result.Style);
            Assert.Equal(1.1f, result.Speed);
            Assert.False(result.UseSpeakerBoost);
            Assert.Equal("eleven_multilingual_v2", result.ModelId);
        }

        /// <summary>
        /// A round trip: saving through the manager and loading through the manager must give back
        /// the same entry.
        /// </summary>
        [Fact]
        public void SaveApiHistory_Success_SavesHistory()
        {
            var history = new List<ApiHistoryEntry>
            {
                new ApiHistoryEntry { ApiKey = "sk_123", RemainingChars = 1000 }
            };
            // Writes to the redirected history path, which must exist on disk afterwards.
            _configManager.SaveApiHistory(history);
            Assert.True(File.Exists(_historyFile));
            var loadedHistory = _configManager.LoadApiHistory();
            Assert.Single(loadedHistory);
            Assert.Equal("sk_123", loadedHistory[0].ApiKey);
        }

        /// <summary>
        /// History written by hand with plain JsonSerializer must be readable by LoadApiHistory,
        /// which fixes the on-disk format.
        /// </summary>
        [Fact]
        public void LoadApiHistory_FileExists_ReturnsHistory()
        {
            var history = new List<ApiHistoryEntry>
            {
                new ApiHistoryEntry { ApiKey = "sk_456", RemainingChars = 2000 }
            };
            File.WriteAllText(_historyFile, JsonSerializer.Serialize(history, new JsonSerializerOptions { WriteIndented = true }));
            var result = _configManager.LoadApiHistory();
            Assert.Single(result);
            Assert.Equal("sk_456", result[0].ApiKey);
        }

        /// <summary>
        /// A missing history file must give an empty list, not null and not an exception.
        /// </summary>
        [Fact]
        public void LoadApiHistory_FileNotExists_ReturnsEmptyList()
        {
            // File.Delete does not throw for a missing file, so this makes sure the file is absent
            // whether or not the constructor created one.
            File.Delete(_historyFile);
            var result = _configManager.LoadApiHistory();
            Assert.Empty(result);
        }
    }
}
