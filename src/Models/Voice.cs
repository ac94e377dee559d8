/*
 * One voice of the voice list. The JSON names are fixed, so voice_list.json reads and writes the
 * same keys whether the camel-case options of ElevenLabsClient or the default options of
 * MainForm.UpdateVoiceListJson are used.
 */
using System.Text.Json.Serialization;

namespace TTSElevenlabs.Models
{
    public class Voice
    {
        [JsonPropertyName("voice_id")]
        public string VoiceId { get; set; }

        [JsonPropertyName("name")]
        public string Name { get; set; }

        [JsonPropertyName("language")]
        public string Language { get; set; }

        [JsonPropertyName("gender")]
        public string Gender { get; set; }

        [JsonPropertyName("preview_url")]
        public string PreviewUrl { get; set; }

        [JsonPropertyName("description")]
        public string Description { get; set; }

        /// <summary>
        /// The voice combo box shows this text.
        /// </summary>
        public override string ToString() => Name;
    }
}
