using CalleNix.Domain.Models.Settings.Host;

namespace CalleNix.Domain.Features.Settings;

/// <summary>
/// Store global parameters available from registry.
/// </summary>
public interface IToolParametersFeature
{
    /// <summary>
    /// Process the given parameters to use in the agent process.
    /// </summary>
    void ExecuteFeature(List<Parameter> parameters);
}
