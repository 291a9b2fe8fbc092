/*
 * JSON response with project ID, finality and new job title as strings next to the inherited
 * UserAction. Absent fields stay empty.
 */
using System.Text.Json.Serialization;

namespace CalleNix.Domain.Legacy.Models
{
    public class ChargebackLegacyPopUpResponse : LiteCommunicationResponse
    {
        [JsonPropertyName("ProjectID")]
        public string ProjectID { get; set; } = string.Empty;

        [JsonPropertyName("Finality")]
        public string Finality { get; set; } = string.Empty;

        [JsonPropertyName("newJobTitle")]
        public string NewJobTitle { get; set; } = string.Empty;
    }
}
