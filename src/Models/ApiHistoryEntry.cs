/*
 * One API key of the key history (api_history.json) with its cached remaining characters, its
 * quota reset time in Unix seconds and when it was last used. The JSON names are fixed, so any
 * serializer options read and write the same keys.
 */
using System;
using System.Text.Json.Serialization;

namespace TTSElevenlabs.Models
{
    public class ApiHistoryEntry
    {
        [JsonPropertyName("apiKey")]
        public string ApiKey { get; set; }

        [JsonPropertyName("remainingChars")]
        public int RemainingChars { get; set; }

        [JsonPropertyName("resetDate")]
        public long ResetDate { get; set; }

        [JsonPropertyName("lastUsed")]
        public DateTime LastUsed { get; set; }
    }
}
