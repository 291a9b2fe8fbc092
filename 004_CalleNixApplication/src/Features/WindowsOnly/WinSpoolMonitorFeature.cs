using CalleNix.Domain.Commons;
using CalleNix.Infra.Commons;
using Serilog;
using System.Diagnostics;

namespace CalleNix.Application.Features.WindowsOnly
{
    /// <summary>
    /// When spool service is stopped, printers fail to function. This feature will monitor if the
    /// service has been completely restarted (which generates a new pid) so we can restart this service.
    /// </summary>
    public class WinSpoolMonitorFeature : TorrelioBackgroundService
    {
        private const string spoolProc = "spoolsv";

        private readonly List<int> procIds;

        private readonly IWinProcessHelper winProcessHelper;

        public static bool SpoolProcHasRestarted { get; set; }

        public WinSpoolMonitorFeature(IWinProcessHelper winProcessHelper)
        {
            // The spooler process IDs seen at construction are the baseline the loop compares
            // against.
            procIds = Process.GetProcessesByName(spoolProc).Select(p => p.Id).ToList();

            // With no spooler running there is no baseline, so this service is restarted after a
            // five-second pause.
            if (procIds.Count == 0)
            {
                Log.Error("Spooler service is not running. Restarting this service");
                Thread.Sleep(TimeSpan.FromSeconds(5));
                winProcessHelper.RestartService();
            }

            this.winProcessHelper = winProcessHelper;
        }

        protected override async Task ExecuteInternalAsync(CancellationToken cToken)
        {
            while (!cToken.IsCancellationRequested)
            {
                // The check passes while at least one running spooler keeps a baseline ID; if all
                // IDs are new or none run, a restart is requested.
                var currentSpoolProc = Process.GetProcessesByName(spoolProc).ToList();

                // The service has been restarted. Restart this service
                if (!currentSpoolProc.Exists(p => procIds.Contains(p.Id)))
                {
                    Log.Error("The process ID of the Spool service has changed. Restarting this service");
                    winProcessHelper.RestartService();
                    // The loop ends after requesting the restart, so no second request follows.
                    break;
                }

                await Task.Delay(TimeSpan.FromSeconds(15), cToken);
            }
        }
    }
}
