using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.Settings;

public interface IMaxJobWarningFeature
{
    /// <summary>
    /// For some ERPs max job warning, depending.
    /// </summary>
    void ExecuteFeature(PrintJob job);
}
