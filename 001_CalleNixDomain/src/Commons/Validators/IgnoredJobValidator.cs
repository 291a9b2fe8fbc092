/*
 * Decides whether a print job is skipped. It runs four checks in order: accounting, minimum size,
 * driver, then port. The first check that hits returns true. The outcome is written to
 * job.IsIgnored on every exit path.
 */
using Microsoft.Extensions.Options;
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Models;
using CalleNix.Domain.Models.Settings;

namespace CalleNix.Domain.Commons.Validators
{
    public class IgnoredJobValidator : IIgnoredJobValidator
    {
        private readonly IOptionsMonitor<AgentSettings> agentSettings;
        private readonly IDriverExceptionValidator driverExceptionValidator;
        private readonly IPortExceptionValidator portExceptionValidator;

        public IgnoredJobValidator(IOptionsMonitor<AgentSettings> agentSettings, IDriverExceptionValidator driverExceptionValidator, IPortExceptionValidator portExceptionValidator)
        {
            this.agentSettings = agentSettings;
            this.driverExceptionValidator = driverExceptionValidator;
            this.portExceptionValidator = portExceptionValidator;
        }

        public bool ValidateJobException(PrintJob job)
        {
            // The printer's EnableAccounting setting wins when it is set. When it is null, the
            // inverse of the global DisableAccounting is used.
            bool accounting = job.PrinterInfo.EnableAccounting ?? !agentSettings.CurrentValue.DisableAccounting;
            // Starts as true, so a check that throws leaves the job marked as ignored while the
            // exception propagates.
            bool shouldBeIgnored = true;
            try
            {
                if (!accounting)
                {
                    JobContext.Logger.Information("The monitor for this printer is disabled, the job will be ignored");
                    return true;
                }
                // For example, a Size of 500 with a MinimumJobSize of 1024 ignores the job.
                if ((long)job.Size < job.Settings.MinimumJobSize)
                {
                    JobContext.Logger.Information("Job will be ignored because the size is less than {0}", job.Settings.MinimumJobSize);
                    return true;
                }
                if (driverExceptionValidator.ValidateDriverException(job.PrinterInfo.Driver))
                {
                    JobContext.Logger.Information("The printer has a blacklisted driver, the job will be ignored");
                    return true;
                }
                // The remote-port and LPD-port allowances come from the job's own settings.
                if (portExceptionValidator.ValidatePortException(job.PrinterInfo.Ports, job.Settings.AllowRemotePorts, job.Settings.AllowLpdPorts))
                {
                    JobContext.Logger.Information("The printer has a blacklisted port, the job will be ignored");
                    return true;
                }
                shouldBeIgnored = false;
            }
            finally
            {
                // Runs for every return, and also when an exception is thrown.
                job.IsIgnored = shouldBeIgnored;
            }
            return false;
        }
    }
}
