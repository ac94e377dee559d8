/*
 * The licence server's answer to a login: whether it was accepted, the reason when it was not,
 * and on acceptance the licence expiry date, the two server-proxy strings and whether server
 * proxies may be used.
 */
using System.Text.Json.Serialization;

namespace TTSElevenlabs.Models
{
    public class LoginResponse
    {
        [JsonPropertyName("success")]
        public bool Success { get; set; }

        [JsonPropertyName("message")]
        public string Message { get; set; }

        [JsonPropertyName("expiryDate")]
        public string ExpiryDate { get; set; }

        [JsonPropertyName("proxyPort1")]
        public string ProxyPort1 { get; set; }

        [JsonPropertyName("proxyPort2")]
        public string ProxyPort2 { get; set; }

        [JsonPropertyName("allowServerProxy")]
        public bool AllowServerProxy { get; set; }
    }
}
