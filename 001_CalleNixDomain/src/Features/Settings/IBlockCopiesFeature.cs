using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.Settings;

/// <summary>
/// Force to 1 copy feature.
/// </summary>
public interface IBlockCopiesFeature
{
    /// <summary>
    /// Processes block copies logic.
    /// </summary>
    void ExecuteFeature(PrintJob job);
}
