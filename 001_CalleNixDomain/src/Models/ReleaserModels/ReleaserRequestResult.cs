/*
 * Releaser request outcomes, with Fail as the zero default.
 */
namespace CalleNix.Domain.Models.ReleaserModels;

public enum ReleaserRequestResult
{
    Fail,
    Success,
    Release
}
