/*
 * Signs in against the licence server. LoginAsync posts the username, password and serial and
 * reads the answer as a LoginResponse. A refusal, an unreadable answer or an unreachable server
 * ends in AuthenticationException with the reason. On acceptance the credentials are kept in the
 * configuration, where auto-login reads them back, and the expiry date, the two server-proxy
 * strings and the server-proxy flag are returned. The setting TTS_LOGIN_URL replaces the address.
 */
using System.Net.Http;
using System.Text;
using System.Text.Json;
using TTSElevenlabs.Exceptions;
using TTSElevenlabs.Models;

namespace TTSElevenlabs.Services
{
    public class AuthenticationService : IDisposable
    {
        private static readonly string LoginUrl = Environment.GetEnvironmentVariable("TTS_LOGIN_URL") ?? "https://tts-license.example/tts/login";
        private readonly ConfigManager _configManager;
        private readonly HttpClient _httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        public AuthenticationService(ConfigManager configManager)
        {
            _configManager = configManager ?? throw new ArgumentNullException(nameof(configManager));
        }

        public async Task<(string expiryDate, string proxyPort1, string proxyPort2, bool allowServerProxy)> LoginAsync(string username, string password, string serialNumber, bool isAutoLogin)
        {
            LoginResponse response;
            bool accepted;
            try
            {
                string body = JsonSerializer.Serialize(new { username, password, serialNumber, isAutoLogin });
                using (var httpResponse = await _httpClient.PostAsync(LoginUrl, new StringContent(body, Encoding.UTF8, "application/json")))
                {
                    response = JsonSerializer.Deserialize<LoginResponse>(await httpResponse.Content.ReadAsStringAsync());
                    accepted = httpResponse.IsSuccessStatusCode && response != null && response.Success;
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"Login request failed: {ex.Message}");
                throw new AuthenticationException($"Login request failed: {ex.Message}", ex);
            }

            if (!accepted)
            {
                Logger.Warn($"Login refused for {username} (auto-login: {isAutoLogin}): {response?.Message}");
                throw new AuthenticationException(response?.Message ?? "The licence server refused the login.");
            }

            _configManager.SaveConfig(username: username, password: password, serialNumber: serialNumber);
            Logger.Info($"Login accepted for {username}. Expiry: {response.ExpiryDate}");
            return (response.ExpiryDate, response.ProxyPort1, response.ProxyPort2, response.AllowServerProxy);
        }

        public void Dispose()
        {
            _httpClient.Dispose();
        }
    }
}
