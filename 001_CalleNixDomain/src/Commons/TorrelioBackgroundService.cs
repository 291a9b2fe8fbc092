using Microsoft.Extensions.Hosting;
using Serilog;

namespace CalleNix.Domain.Commons
{
    /// <summary>
    /// Base for hosted services: subclasses implement ExecuteInternalAsync. TaskCanceledException
    /// is rethrown without logging. Any other exception, including a plain
    /// OperationCanceledException, is logged as fatal with its message and then rethrown.
    /// </summary>
    public abstract class TorrelioBackgroundService : BackgroundService
    {
        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            try
            {
                await ExecuteInternalAsync(stoppingToken);
            }
            catch (TaskCanceledException)
            {
                throw;
            }
            catch (Exception e)
            {
                Log.Fatal("Background service exception: {0}", e.Message);
                throw;
            }
        }

        protected abstract Task ExecuteInternalAsync(CancellationToken cToken);
    }
}
