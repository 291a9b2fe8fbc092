/*
 * JSON response that adds a new job title and duplex and mono conversion values, all strings
 * defaulting to empty, to the inherited UserAction.
 */
using System.Text.Json.Serialization;

namespace CalleNix.Domain.Legacy.Models
{
    public class AlertLegacyPopUpResponse : LiteCommunicationResponse
    {
        [JsonPropertyName("newJobTitle")]
        public string NewJobTitle { get; set; } = string.Empty;

        [JsonPropertyName("ConvertDuplex")]
        public string ConvertDuplex { get; set; } = string.Empty;

        [JsonPropertyName("ConvertMono")]
        public string ConvertMono { get; set; } = string.Empty;
    }
}
