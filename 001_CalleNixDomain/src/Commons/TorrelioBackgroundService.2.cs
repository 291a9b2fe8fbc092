using Microsoft.Extensions.Hosting;
using Serilog;

namespace CalleNix.Domain.Commons;

public abstract class TorrelioBackgroundService : BackgroundService
{
    protected abstract Task ExecuteInternalAsync(CancellationToken cToken);


    /// <summary>
    /// This wrapper logs any failure other than cancellation as Fatal before rethrowing it. Whether
    /// the host then stops depends on the host's BackgroundService exception settings.
    /// </summary>
    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        try
        {
            await ExecuteInternalAsync(stoppingToken);
        }
        catch (TaskCanceledException)
        {
            // This exception is expected
            throw; // For services, just rethrow for the next-level handler
        }
        catch (Exception ex)
        {
            Log.Fatal("Background service exception: {0}", ex.Message);
            throw; // For services, just rethrow for the next-level handler
        }
    }
}
