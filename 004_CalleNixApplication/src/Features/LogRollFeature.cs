/*
 * Rolls the loggers and rebuilds the global logger once per calendar day, checking every five
 * minutes.
 */
using CalleNix.Domain.Commons;
using CalleNix.Domain.Features.Loggers;

namespace CalleNix.Application.Features
{
    public class LogRollFeature : TorrelioBackgroundService
    {
        protected override async Task ExecuteInternalAsync(CancellationToken cToken)
        {
            var today = DateTime.Now;
            while (!cToken.IsCancellationRequested)
            {
                // The roll happens at the first check after the date changes whose minute is 5 or
                // later, e.g. a check at 00:02 skips and one at 00:07 rolls; today is then reset
                // so the roll happens once per day.
                if (DateTime.Now.Date != today.Date)
                {
                    if (DateTime.Now.Minute >= 5)
                    {
                        today = DateTime.Now;
                        LogHelper.RollLoggers();
                        LogHelper.SetupGlobalLogger();
                    }
                }

                await Task.Delay(TimeSpan.FromMinutes(5), cToken);
            }
        }
    }
}
