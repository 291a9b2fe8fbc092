/*
 * Declares asynchronous loading of advanced settings for a print job, returning a PrintJob.
 */
using CalleNix.Domain.Models;
using System.Threading;
using System.Threading.Tasks;


namespace CalleNix.Domain.Features.Settings;

public interface ISettingsLoader
{
    public Task<PrintJob> LoadAdvancedSettings(PrintJob job, CancellationToken cToken);
}
