/*
 * JSON response carrying domain name, password and user name as strings next to the inherited
 * UserAction. An absent field leaves an empty string, not null.
 */
using System.Text.Json.Serialization;

namespace CalleNix.Domain.Legacy.Models
{
    public class AuthenticationLegacyPopUpResponse : LiteCommunicationResponse
    {
        [JsonPropertyName("domainName")]
        public string DomainName { get; set; } = string.Empty;

        [JsonPropertyName("password")]
        public string Password { get; set; } = string.Empty;

        [JsonPropertyName("userName")]
        public string UserName { get; set; } = string.Empty;
    }
}
