/*
 * Checks every five minutes whether the local date has changed since the last roll and, if so,
 * rolls the log files and rebuilds the global logger.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using CalleNix.Domain.Commons;
using CalleNix.Domain.Features.Loggers;

namespace CalleNix.Application.BackgroundServices;

public class LogRollService : TorrelioBackgroundService
{
    protected override async Task ExecuteInternalAsync(CancellationToken cToken)
    {
        DateTime lastRun = DateTime.Now;

        while (!cToken.IsCancellationRequested)
        {
            //If day changed and it's past 00:05, roll the logs
            if (DateTime.Now.Date != lastRun.Date)
            {
                // Minute is the minute within the hour: a check at 00:03 waits, and the next one
                // at 00:08 rolls.
                if (DateTime.Now.Minute >= 5)
                {
                    lastRun = DateTime.Now;
                    LogHelper.RollLoggers();
                    LogHelper.SetupGlobalLogger();
                }
            }

            await Task.Delay(TimeSpan.FromMinutes(5), cToken);
        }
        Serilog.Log.Debug("LogRollService stopped");
    }
}
