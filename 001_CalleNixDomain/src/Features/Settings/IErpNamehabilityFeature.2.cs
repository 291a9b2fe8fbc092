using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.Settings;

public interface IErpNamehabilityFeature
{
    /// <summary>
    /// Name habilitation for some ERPs.
    /// </summary>
    void ExecuteFeature(PrintJob job);
}
