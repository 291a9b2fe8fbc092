using CalleNix.Domain.Models;
using CalleNix.Domain.Models.Settings.Host;
using System.Collections.Generic;

namespace CalleNix.Domain.Features.Settings;

/// <summary>
/// Implements additional parameters by client controlTool spool parameters.
/// </summary>
public interface IToolParametersFeature
{
    /// <summary>
    /// Use and remove ToolParameters list.
    /// </summary>
    void ExecuteFeature(List<Parameter> parameters);
}
