/*
 * Generic reply shape: a releaser request result, a version string and an error description.
 */
namespace CalleNix.Domain.Models.ReleaserModels
{
    public class LocalSecurePrintGenericResult
    {
        public ReleaserRequestResult Result { get; set; }
        public string Version { get; set; } = string.Empty;
        public string ErrorDescription { get; set; } = string.Empty;
    }
}
