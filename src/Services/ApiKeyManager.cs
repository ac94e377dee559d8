/*
 * Chooses the API key for each chunk of a conversion and keeps the key history's quota figures.
 * Selection tries the keys with the most cached characters first, refreshes each tried key's count
 * from the speech API and stores it; cached counts are only estimates. A key qualifies only when it
 * holds more than the 100 characters that TextToSpeechService holds back, so the service can
 * always cut a chunk from it.
 */
using TTSElevenlabs.Exceptions;
using TTSElevenlabs.Models;

namespace TTSElevenlabs.Services
{
    public class ApiKeyManager
    {
        /// <summary>
        /// TextToSpeechService's BufferChars plus SafeBuffer.
        /// </summary>
        private const int ReservedChars = 100;
        private readonly ElevenLabsClient _client;
        private readonly ConfigManager _configManager;
        private List<ApiHistoryEntry> _apiHistory;

        public ApiKeyManager(ElevenLabsClient client, ConfigManager configManager)
        {
            _client = client ?? throw new ArgumentNullException(nameof(client));
            _configManager = configManager ?? throw new ArgumentNullException(nameof(configManager));
        }

        protected ApiKeyManager()
        {
        }

        /// <summary>
        /// Returns null when no key holds more than the reserve; a failing history load is not
        /// caught, and a key whose refresh fails is passed over.
        /// </summary>
        public virtual async Task<(string ApiKey, int RemainingChars, long ResetDateUnix)?> SelectSuitableApiKey(int requiredChars)
        {
            _apiHistory = _configManager.LoadApiHistory();
            foreach (var entry in _apiHistory.OrderByDescending(e => e.RemainingChars).ToList())
            {
                try
                {
                    var (remaining, resetTime) = await _client.GetRemainingCharactersAsync(entry.ApiKey);
                    entry.RemainingChars = remaining;
                    entry.ResetDate = resetTime;
                    _configManager.SaveApiHistory(_apiHistory);
                    if (remaining > ReservedChars)
                    {
                        Logger.Info($"Selected key {Short(entry.ApiKey)}... with {remaining} characters for {requiredChars} required.");
                        return (entry.ApiKey, remaining, resetTime);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Warn($"Failed to refresh key {Short(entry.ApiKey)}...: {ex.Message}");
                }
            }
            Logger.Warn($"No API key with quota for {requiredChars} characters.");
            return null;
        }

        public virtual Task SetRemainingChars(string apiKey, int remainingChars)
        {
            _apiHistory = _configManager.LoadApiHistory();
            var entry = _apiHistory.FirstOrDefault(e => e.ApiKey == apiKey);
            if (entry == null)
            {
                Logger.Warn($"API key {Short(apiKey)}... not found in cache.");
                return Task.CompletedTask;
            }
            entry.RemainingChars = remainingChars;
            entry.LastUsed = DateTime.Now;
            Save();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Subtracts the characters used from the key's cached count and saves once. An empty
        /// history is saved as it is.
        /// </summary>
        public virtual Task UpdateQuota(string apiKey, int charsUsed)
        {
            if (string.IsNullOrEmpty(apiKey))
            {
                throw new ApiKeyException("API key cannot be empty.");
            }
            _apiHistory = _configManager.LoadApiHistory();
            var entry = _apiHistory.FirstOrDefault(e => e.ApiKey == apiKey);
            if (entry == null && _apiHistory.Any())
            {
                throw new ApiKeyException($"API key {Short(apiKey)}... not found in cache.");
            }
            if (entry != null)
            {
                entry.RemainingChars -= charsUsed;
                entry.LastUsed = DateTime.Now;
            }
            else
            {
                Logger.Warn($"API key history is empty; no quota updated for {Short(apiKey)}....");
            }
            Save();
            return Task.CompletedTask;
        }

        public virtual Task SaveChangesAsync()
        {
            if (_apiHistory != null)
            {
                Save();
            }
            return Task.CompletedTask;
        }

        private void Save()
        {
            try
            {
                _configManager.SaveApiHistory(_apiHistory);
            }
            catch (Exception ex)
            {
                Logger.Error($"Failed to save API history: {ex.Message}");
                throw new ApiKeyException($"Failed to save API history: {ex.Message}", ex);
            }
        }

        private static string Short(string apiKey) => apiKey.Substring(0, Math.Min(8, apiKey.Length));
    }
}
