/*
 * Keeps the application's settings and a cached API history as JSON files under the user's
 * LocalApplicationData folder, and keeps that history in step with a per-machine copy on a server.
 * The public constructor resolves every path and the server URL, so it must run before any other
 * member. Settings live in config.json as a flat key/value object: SaveConfig merges into it, and
 * each getter reloads it from disk on every call. The history sync works from two small metadata
 * files holding timestamps. InitializeApiHistoryAsync compares those timestamps with the history
 * file's write time to decide whether to download, and SaveApiHistory updates them so that program
 * writes are not mistaken for manual edits.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using TTSElevenlabs.Models;
using TTSElevenlabs.Exceptions;
using System.Net.Http;
using System.Threading.Tasks;
using System.Globalization;
using System.Net;

namespace TTSElevenlabs.Services
{
    public class ConfigManager
    {
        private readonly string configFile;
        private readonly string historyFile;
        private readonly string historyLastModifiedFile; // Stores server Last-Modified
        private readonly string historyLocalModifiedFile; // Stores local file modification time
        /// <summary>
        /// Set once in the constructor to the history address for this machine's MAC address; every
        /// HEAD and GET in the sync uses it.
        /// </summary>
        private readonly string apiHistoryUrl;
        private readonly JsonSerializerOptions jsonOptions;
        /// <summary>
        /// Shared by every history request; tests replace it by reflection.
        /// </summary>
        private static readonly HttpClient _httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };

        /// <summary>
        /// Leaves every readonly field null, so a subclass created this way must override any
        /// member it calls that reads paths, the URL or the serializer options.
        /// </summary>
        protected ConfigManager()
        {
        }

        public ConfigManager(MacAddressHelper macAddressHelper)
        {
            // The two folders are siblings under LocalApplicationData\Programs; config.json goes
            // in System_Config, and the history plus its two metadata files go in System_Api.
            var systemApiFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Programs", "System_Api");
            var systemConfigFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Programs", "System_Config");

            try
            {
                // Directory.CreateDirectory also creates missing parents, so Programs itself need
                // not exist beforehand.
                if (!Directory.Exists(systemApiFolder)) Directory.CreateDirectory(systemApiFolder);
                if (!Directory.Exists(systemConfigFolder)) Directory.CreateDirectory(systemConfigFolder);

                configFile = Path.Combine(systemConfigFolder, "config.json");
                historyFile = Path.Combine(systemApiFolder, "api_history.json");
                historyLastModifiedFile = Path.Combine(systemApiFolder, "api_history.lastmodified");
                historyLocalModifiedFile = Path.Combine(systemApiFolder, "api_history.localmodified");

                string macAddress = macAddressHelper.GetMacAddress();
                // The base is concatenated as is, so a value supplied through TTS_HISTORY_URL
                // needs its trailing slash before the MAC address segment.
                apiHistoryUrl = $"{Environment.GetEnvironmentVariable("TTS_HISTORY_URL") ?? "https://tts-history.example/tts/api/"}{macAddress}/api_history.json";
                // Seeds an empty list only when no history file exists, so an existing local cache
                // survives construction.
                if (!File.Exists(historyFile))
                {
                    var emptyHistory = new List<ApiHistoryEntry>();
                    string emptyJson = JsonSerializer.Serialize(emptyHistory, jsonOptions);
                    File.WriteAllText(historyFile, emptyJson);
                }
            }
            catch (Exception ex)
            {
                // Any failure while creating folders, resolving the MAC address or seeding the
                // file is rethrown as ConfigException with the original as inner exception, so
                // construction fails instead of leaving half-set paths.
                throw new ConfigException("Không khởi tạo được ConfigManager: Không thể tạo thư mục hoặc file api_history.json/config.json. " + ex.Message, ex);
            }

            // One options instance serves every serialize and deserialize call here: camelCase
            // names, indented output, and null properties omitted on write.
            jsonOptions = new JsonSerializerOptions
            {
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
                WriteIndented = true,
                DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
            };
        }

        public string ConfigFile => configFile;
        public string HistoryFile => historyFile;

        /// <summary>
        /// Never throws to its caller; every failure is logged and the method returns, leaving the
        /// local api_history.json as the cache. Each attempt reads the metadata, sends a HEAD
        /// request, may skip the download, and otherwise sends a GET and saves the body. Only a
        /// failed GET status or an exception leads to another attempt.
        /// </summary>
        public async Task InitializeApiHistoryAsync()
        {
            // Shared by both retry paths, a non-success GET status and a thrown exception; three
            // attempts at most, with a one-second pause between them.
            int retryCount = 0;
            const int maxRetries = 3;

            try
            {
                // If the folder cannot be created, the method gives up at once without any network
                // call.
                string directory = Path.GetDirectoryName(historyFile);
                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                    Logger.Info($"Created directory: {directory}");
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"Failed to create directory for {historyFile}: {ex.Message}");
                return;
            }

            while (retryCount < maxRetries)
            {
                try
                {
                    // Ensure metadata files exist; used to track manual edits
                    if (!File.Exists(historyLastModifiedFile))
                    {
                        // Seeding with the current UTC time gives a first run a value to send as
                        // If-Modified-Since and to compare against.
                        await File.WriteAllTextAsync(historyLastModifiedFile, DateTime.UtcNow.ToString("O"));
                    }
                    if (!File.Exists(historyLocalModifiedFile))
                    {
                        await File.WriteAllTextAsync(historyLocalModifiedFile, DateTime.UtcNow.ToString("O"));
                    }

                    // Get local file modification time
                    DateTime? localFileLastModified = null;
                    if (File.Exists(historyFile))
                    {
                        // LastWriteTimeUtc is compared directly with the stored value, so the two
                        // must match exactly, to the tick, for a write to count as the program's
                        // own.
                        localFileLastModified = new FileInfo(historyFile).LastWriteTimeUtc; // Use UTC
                    }

                    // Get stored local modification time
                    DateTime? storedLocalModified = null;
                    if (File.Exists(historyLocalModifiedFile))
                    {
                        string storedLocalModifiedStr = await File.ReadAllTextAsync(historyLocalModifiedFile);
                        // RoundtripKind keeps the kind or offset carried by an "O" string, so the
                        // ToUniversalTime that follows yields UTC whichever writer produced the
                        // text.
                        if (DateTime.TryParse(storedLocalModifiedStr, null, DateTimeStyles.RoundtripKind, out DateTime parsedStoredLocalModified))
                        {
                            storedLocalModified = parsedStoredLocalModified.ToUniversalTime(); // Ensure UTC
                        }
                        else
                        {
                            Logger.Warn($"Invalid stored local modification time: {storedLocalModifiedStr}");
                        }
                    }

                    // Get Last-Modified from api_history.lastmodified (server's last-modified)
                    DateTime? serverLastModified = null;
                    if (File.Exists(historyLastModifiedFile))
                    {
                        string lastModifiedString = await File.ReadAllTextAsync(historyLastModifiedFile);
                        Logger.Info($"Local Last-Modified for api_history.json: {lastModifiedString}");
                        // A value that fails to parse leaves serverLastModified null, and the HEAD
                        // request is then sent without If-Modified-Since.
                        if (DateTime.TryParse(lastModifiedString, null, DateTimeStyles.AdjustToUniversal, out DateTime parsedLastModified))
                        {
                            serverLastModified = parsedLastModified.ToUniversalTime(); // Ensure UTC
                        }
                    }

                    // Create HEAD request to check server file status
                    using (var headRequest = new HttpRequestMessage(HttpMethod.Head, apiHistoryUrl))
                    {
                        if (serverLastModified.HasValue)
                        {
                            // HTTP date headers use the RFC 1123 form that the "R" format
                            // produces, always in GMT.
                            string lastModified = serverLastModified.Value.ToString("R", CultureInfo.InvariantCulture);
                            headRequest.Headers.Add("If-Modified-Since", lastModified);
                        }
                        var headResponse = await _httpClient.SendAsync(headRequest);

                        // Get Last-Modified from server
                        DateTime? headLastModified = headResponse.Content.Headers.LastModified?.UtcDateTime;
                        if (headLastModified.HasValue)
                        {
                            serverLastModified = headLastModified;
                        }
                        Logger.Info($"Server Last-Modified (UTC): {serverLastModified?.ToString("O")}");

                        // Check if local file was modified by program or manually
                        bool isModifiedByProgram = localFileLastModified.HasValue && storedLocalModified.HasValue &&
                                                 localFileLastModified.Value == storedLocalModified.Value;
                        Logger.Info($"Is modified by program: {isModifiedByProgram}");
                        // Going by the comparison, this is true when the local file's write time
                        // is later than the server's Last-Modified, not the other way round.
                        bool isServerNewer = localFileLastModified.HasValue && serverLastModified.HasValue &&
                                           localFileLastModified.Value > serverLastModified.Value;
                        bool isModifiedManually = localFileLastModified.HasValue && storedLocalModified.HasValue &&
                                                localFileLastModified.Value != storedLocalModified.Value;
                        // Guards the case where the local-modified metadata file is absent at this
                        // point; with no stored time, the file cannot count as edited by hand.
                        if (!File.Exists(historyLocalModifiedFile))
                        {
                            isModifiedManually = false;
                            Logger.Info($"No {historyLocalModifiedFile} found, treating as not manually modified.");
                        }
                        Logger.Info($"Is manually modified: {isModifiedManually}");

                        // Logic for downloading or skipping
                        if (!isModifiedManually) // Skip checks if file was manually modified
                        {
                            // Example: server time 09:00, local file and stored time both 10:00
                            // means the program wrote locally after the server copy, so nothing is
                            // fetched.
                            if (isServerNewer && isModifiedByProgram) // Local file is newer than the server copy and was modified by program
                            {
                                return; // Skip download
                            }
                            else if (headResponse.StatusCode == HttpStatusCode.NotModified && !isServerNewer && !isModifiedManually) // No changes on server and no manual edits
                            {
                                return; // Skip download
                            }
                        }

                        // Proceed with GET request
                        var fullResponse = await _httpClient.GetAsync(apiHistoryUrl);
                        // Only a non-success status is retried here; the error body is read solely
                        // for the log message.
                        if (!fullResponse.IsSuccessStatusCode)
                        {
                            string errorContent = await fullResponse.Content.ReadAsStringAsync();
                            Logger.Warn($"Failed to fetch api_history.json from server. Status: {fullResponse.StatusCode}, Reason: {fullResponse.ReasonPhrase}, Details: {errorContent}. Attempt {retryCount + 1}/{maxRetries}.");
                            retryCount++;
                            if (retryCount >= maxRetries)
                            {
                                Logger.Error($"Failed to fetch API history after {maxRetries} retries. Using local cache.");
                                return;
                            }
                            await Task.Delay(1000); // Wait before retrying
                            continue;
                        }

                        // Verify response is valid JSON
                        string result = await fullResponse.Content.ReadAsStringAsync();
                        // An empty body, or one starting with markup such as an HTML page, ends
                        // the sync without a retry and keeps the local file.
                        if (string.IsNullOrWhiteSpace(result) || result.TrimStart().StartsWith("<"))
                        {
                            Logger.Warn($"Server response is not valid JSON (Content: '{result}'). Falling back to local cache.");
                            return;
                        }

                        // Deserializing only validates the body; the raw server text is what gets
                        // written to disk.
                        var newApiHistory = JsonSerializer.Deserialize<List<ApiHistoryEntry>>(result, jsonOptions);
                        if (newApiHistory == null)
                        {
                            Logger.Warn("Server returned a successful response, but the API history could not be deserialized. Using local cache.");
                            return;
                        }

                        // Save file to api_history.json
                        try
                        {
                            // Writes the server text exactly as received, so its formatting can
                            // differ from what SaveApiHistory produces.
                            await File.WriteAllTextAsync(historyFile, result);
                            // Update server Last-Modified in api_history.lastmodified
                            serverLastModified = fullResponse.Content.Headers.LastModified?.UtcDateTime;
                            if (serverLastModified.HasValue)
                            {
                                await File.WriteAllTextAsync(historyLastModifiedFile, serverLastModified.Value.ToString("O", CultureInfo.InvariantCulture));
                            }
                            // The program's own write, so it is not taken for a manual edit
                            DateTime localModTime = new FileInfo(historyFile).LastWriteTimeUtc;
                            await File.WriteAllTextAsync(historyLocalModifiedFile, localModTime.ToString("O", CultureInfo.InvariantCulture));
                            return;
                        }
                        catch (Exception saveEx)
                        {
                            Logger.Warn($"Failed to cache API history or update metadata: {saveEx.Message}");
                            return;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error($"Failed to fetch API history from server: {ex.Message}. Attempt {retryCount + 1}/{maxRetries}.");
                    retryCount++;
                    if (retryCount >= maxRetries)
                    {
                        Logger.Error($"Failed to fetch API history after {maxRetries} retries. Using local cache.");
                        return;
                    }
                    await Task.Delay(1000);
                }
            }
            Logger.Error($"Failed to fetch API history after {maxRetries} retries. Using local cache.");
        }

        /// <summary>
        /// A missing file, a blank file or a JSON null all yield an empty list; unreadable or
        /// malformed content is rethrown as ConfigException.
        /// </summary>
        public virtual List<ApiHistoryEntry> LoadApiHistory()
        {
            try
            {
                if (!File.Exists(historyFile))
                {
                    return new List<ApiHistoryEntry>();
                }
                string json = File.ReadAllText(historyFile);
                if (string.IsNullOrWhiteSpace(json))
                {
                    return new List<ApiHistoryEntry>();
                }
                var apiHistory = JsonSerializer.Deserialize<List<ApiHistoryEntry>>(json, jsonOptions);
                return apiHistory ?? new List<ApiHistoryEntry>();
            }
            catch (Exception ex)
            {
                throw new ConfigException("Failed to load API history.", ex);
            }
        }

        /// <summary>
        /// A null argument is saved as an empty JSON array, and the file is replaced as a whole,
        /// not merged.
        /// </summary>
        public virtual void SaveApiHistory(List<ApiHistoryEntry> apiHistory)
        {
            try
            {
                if (apiHistory == null)
                {
                    apiHistory = new List<ApiHistoryEntry>();
                }
                string json = JsonSerializer.Serialize(apiHistory, jsonOptions);
                File.WriteAllText(historyFile, json);
                // Update local modification time
                DateTime localModTime = new FileInfo(historyFile).LastWriteTime;
                File.WriteAllText(historyLocalModifiedFile, localModTime.ToString("O"));
            }
            catch (Exception ex)
            {
                throw new ConfigException("Failed to save API history.", ex);
            }
        }

        /// <summary>
        /// A missing file gives an empty dictionary. Values come back as JSON elements rather than
        /// CLR types, which is why the getters convert them through ToString. A parse failure is
        /// thrown as ConfigException and is not caught by the getters.
        /// </summary>
        private Dictionary<string, object> LoadConfig()
        {
            try
            {
                if (!File.Exists(configFile))
                {
                    return new Dictionary<string, object>();
                }
                string json = File.ReadAllText(configFile);
                var config = JsonSerializer.Deserialize<Dictionary<string, object>>(json, jsonOptions);
                return config ?? new Dictionary<string, object>();
            }
            catch (Exception ex)
            {
                throw new ConfigException("Failed to load configuration.", ex);
            }
        }

        /// <summary>
        /// Reads the current settings, overwrites only the keys whose arguments were supplied, and
        /// writes the whole object back, so keys it does not touch are preserved.
        /// </summary>
        public void SaveConfig(string apiKey = null, string proxyIp = null, string proxyType = null,
                              string voiceId = null, float? stability = null, float? similarityBoost = null,
                              float? style = null, float? speed = null, bool? useSpeakerBoost = null,
                              string username = null, string password = null, string serialNumber = null,
                              string caller = null, string modelId = null,
                              int? characterUsed = null, int? characterTotal = null, DateTime? lastUpdated = null, string actionType = null)
        {
            try
            {
                var config = LoadConfig();
                // Null and empty strings leave the stored value unchanged, so these parameters
                // cannot be used to clear a setting.
                if (!string.IsNullOrEmpty(apiKey)) config["apiKey"] = apiKey;
                if (!string.IsNullOrEmpty(proxyIp)) config["proxyIp"] = proxyIp;
                // The proxyType argument is stored under the key "proxyMode", which is the key
                // GetProxySettings reads back.
                if (!string.IsNullOrEmpty(proxyType)) config["proxyMode"] = proxyType;
                // Only a null is skipped here, so an empty string does replace the stored default
                // voice.
                if (voiceId != null) config["defaultVoiceId"] = voiceId;
                if (stability.HasValue) config["stability"] = stability.Value;
                // The similarityBoost argument is stored under "similarity", the key
                // GetVoiceSettings reads.
                if (similarityBoost.HasValue) config["similarity"] = similarityBoost.Value;
                if (style.HasValue) config["style"] = style.Value;
                if (speed.HasValue) config["speed"] = speed.Value;
                if (useSpeakerBoost.HasValue) config["useSpeakerBoost"] = useSpeakerBoost.Value;
                if (!string.IsNullOrEmpty(username)) config["username"] = username;
                if (!string.IsNullOrEmpty(password)) config["password"] = password;
                if (!string.IsNullOrEmpty(serialNumber)) config["serialNumber"] = serialNumber;
                if (!string.IsNullOrEmpty(modelId)) config["modelId"] = modelId;

                string json = JsonSerializer.Serialize(config, jsonOptions);
                File.WriteAllText(configFile, json);
            }
            catch (Exception ex)
            {
                throw new ConfigException("Failed to save configuration.", ex);
            }
        }

        public string GetApiKey()
        {
            var config = LoadConfig();
            // Returns null when the key is absent; otherwise it returns the element's text.
            return config.TryGetValue("apiKey", out var apiKey) ? apiKey.ToString() : null;
        }

        public (string ProxyIp, string ProxyMode) GetProxySettings()
        {
            var config = LoadConfig();
            string ip = config.TryGetValue("proxyIp", out var proxyIp) ? proxyIp.ToString() : null;
            string mode = config.TryGetValue("proxyMode", out var proxyMode) ? proxyMode.ToString() : null;
            return (ip, mode);
        }
        public string GetDefaultVoiceId()
        {
            var config = LoadConfig();
            return config.TryGetValue("defaultVoiceId", out var voiceId) ? voiceId.ToString() : null;
        }

        public (float Stability, float Similarity, float Style, float Speed, bool UseSpeakerBoost, string ModelId) GetVoiceSettings()
        {
            var config = LoadConfig();
            // Each setting falls back to its default when the key is missing or its text does not
            // parse. Example: no "stability" key gives 0.5f, and a stored 0.3 is read back as text
            // "0.3" and parsed with the invariant culture to 0.3f.
            float stability = config.TryGetValue("stability", out var s) && float.TryParse(s.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out var stab) ? stab : 0.5f;
            float similarity = config.TryGetValue("similarity", out var sim) && float.TryParse(sim.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out var simVal) ? simVal : 0.75f;
            float style = config.TryGetValue("style", out var st) && float.TryParse(st.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out var styleVal) ? styleVal : 0.0f;
            float speed = config.TryGetValue("speed", out var sp) && float.TryParse(sp.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out var speedVal) ? speedVal : 1.0f;
            // A missing or unparseable flag defaults to true, unlike the numeric settings, which
            // fall back to their own defaults.
            bool useSpeakerBoost = config.TryGetValue("useSpeakerBoost", out var usb) && bool.TryParse(usb.ToString(), out var usbVal) ? usbVal : true;
            // modelId has no default and stays null when not saved.
            string modelId = config.TryGetValue("modelId", out var modelIdValue) ? modelIdValue.ToString() : null;
            return (stability, similarity, style, speed, useSpeakerBoost, modelId);
        }

        public (string Username, string Password, string SerialNumber) GetLoginCredentials()
        {
            var config = LoadConfig();
            string username = config.TryGetValue("username", out var user) ? user.ToString() : null;
            string password = config.TryGetValue("password", out var pass) ? pass.ToString() : null;
            string serialNumber = config.TryGetValue("serialNumber", out var serial) ? serial.ToString() : null;
            return (username, password, serialNumber);
        }

        /// <summary>
        /// Reloads the config on every get and returns a new list each time, so changes made to the
        /// returned list are not saved.
        /// </summary>
        public virtual List<string> EmphasisKeywords
        {
            get
            {
                Dictionary<string, object> config = LoadConfig();
                List<string> keywords;
                if (config.TryGetValue("emphasisKeywords", out object keywordsObj))
                {
                    try
                    {
                        // A JSON array element's ToString gives its raw JSON text, which is parsed
                        // again here into strings. A stored value of any other shape fails and is
                        // logged, which yields an empty list.
                        keywords = JsonSerializer.Deserialize<List<string>>(keywordsObj.ToString(), jsonOptions) ?? new List<string>();
                    }
                    catch (Exception ex)
                    {
                        Logger.Error($"Failed to deserialize emphasisKeywords: {ex.Message}");
                        keywords = new List<string>();
                    }
                }
                else
                {
                    keywords = new List<string>();
                }
                return keywords;
            }
        }
    }

    /// <summary>
    /// Maps a JSON object whose "voices" property holds the voice list; a missing property leaves
    /// Voices null.
    /// </summary>
    public class VoiceListWrapper
    {
        [JsonPropertyName("voices")]
        public List<Voice> Voices { get; set; }
    }
}
