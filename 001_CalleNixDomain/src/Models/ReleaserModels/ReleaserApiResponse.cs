/*
 * Reply from the releaser API. The result is written as its enum name, alongside an error ID and
 * description.
 */
using System.Text.Json.Serialization;

namespace CalleNix.Domain.Models.ReleaserModels;

public class ReleaserApiResponse
{
    public string Version { get; set; } = "1.0";
    public string ErrorDescription { get; set; } = string.Empty; 
    public int ErrorID { get; set; }

    [JsonConverter(typeof(JsonStringEnumConverter))]
    public ReleaserRequestResult Result { get; set; } = ReleaserRequestResult.Success;
}
