using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.Settings;

/// <summary>
/// Keeps information about Erp
/// </summary>
public interface IErpNamehabilityFeature
{
    /// <summary>
    /// We only assgin job.ErpTag in getting the registry value of OverrideErpData.
    /// </summary>
    void ExecuteFeature(PrintJob job);
}
