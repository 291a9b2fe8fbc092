/*
 * Declares a feature step that runs against a print job and returns nothing.
 */
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.Settings;

public interface IBlockCopiesFeature
{
    void ExecuteFeature(PrintJob job);
}
