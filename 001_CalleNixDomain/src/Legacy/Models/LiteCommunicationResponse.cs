/*
 * Base response holding only the UserAction string inherited by the pop-up responses.
 */
using System.Text.Json.Serialization;

namespace CalleNix.Domain.Legacy.Models
{
    public class LiteCommunicationResponse
    {
        [JsonPropertyName("UserAction")]
        public string UserAction { get; set; } = string.Empty;
    }
}
