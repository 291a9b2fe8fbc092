/*
 * Builds the authentication request sent to the host: a fixed object name and version, the
 * authentication type written as its enum name and defaulting to None, and a list of
 * authentication data strings.
 */
using System.Text.Json.Serialization;

namespace CalleNix.Domain.Models;

#nullable disable

public class HostUserAuthentication
{
    [JsonPropertyName("objectName")]
    public string               ObjectName => "Access_UserAuthentication";
    [JsonPropertyName("version")]
    public string               Version => "Access_UserAuthentication";
    [JsonPropertyName("authenticationType")]
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public HostAuthType         AuthenticationType {get;set;} = HostAuthType.None;
    [JsonPropertyName("authenticationData")]
    public List<string>         AuthenticationData {get;set;} = new();
}
