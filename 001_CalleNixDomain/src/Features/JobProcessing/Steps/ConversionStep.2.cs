/*
 * Applies conversion policies to a print job in a fixed order: advanced settings, an optional mono
 * or duplex choice that needs the user, toner saving, the conversion itself, then the security
 * tag. On Windows the conversion library does the work; on other systems a CUPS conversion runs,
 * with an extra adjustment pass when a new CUPS job is requested. Errors go to the offline-mode
 * handler. Auditing and removal of the temporary file sit in finally, so they run whether or not a
 * stage failed.
 */
using CalleNix.Domain.Commons;
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Features.Auditing;
using CalleNix.Domain.Features.Policies.Conversion;
using CalleNix.Domain.Features.Settings;
using CalleNix.Domain.Models;
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace CalleNix.Domain.Features.JobProcessing.Steps
{
    public class ConversionStep : IConversionStep
    {
        private readonly IConversionLib conversionLib;
        private readonly IConvertedJobAdjuster convertedJobAdjuster;
        private readonly ISecurityTag secureConversion;
        private readonly IEcoToner ecoToner;
        private readonly IOfflineModeHandler offlineModeHandler;
        private readonly IRuntimeHelper runtimeHelper;
        private readonly ICupsJobConversion cupsJobConversion;
        private readonly IConversionHelper conversionHelper;
        private readonly IAuditing auditing;

        public ConversionStep(
            IConversionLib conversionLib,
            IConvertedJobAdjuster convertedJobAdjuster,
            ISecurityTag secureConversion,
            IEcoToner ecoToner,
            IOfflineModeHandler offlineModeHandler,
            IRuntimeHelper runtimeHelper,
            ICupsJobConversion cupsJobConversion,
            IConversionHelper conversionHelper,
            IAuditing auditing)
        {
            this.conversionLib = conversionLib;
            this.convertedJobAdjuster = convertedJobAdjuster;
            this.secureConversion = secureConversion;
            this.ecoToner = ecoToner;
            this.offlineModeHandler = offlineModeHandler;
            this.runtimeHelper = runtimeHelper;
            this.cupsJobConversion = cupsJobConversion;
            this.conversionHelper = conversionHelper;
            this.auditing = auditing;
        }

        public async Task ExecuteStep(PrintJob job, CancellationToken cToken)
        {
            try
            {
                JobContext.Logger.Information("Executing conversion step");

                PrintJobPolicyInfo policies = job.Policies;

                // Runs before the policy checks below, so anything it sets on the job is already
                // visible to them.
                this.conversionHelper.ProcessAdvancedSettings(job);

                // The user is prompted only when a policy calls for a choice. This comes before
                // the conversion, so its outcome is in place when job.HasConversion and the
                // conversion flags are read.
                if (policies.MonoRequiresUserAction
                    || policies.DuplexRequiresUserAction)
                {
                    await this.conversionHelper.ProcessOptionalConversion(job, policies, cToken);
                }

                if (policies.SaveTonerRuleEnabled)
                {
                    this.ecoToner.ProcessEconomy(job, cToken);
                }

                if (job.HasConversion)
                {
                    await this.ProcessConversion(job, cToken);
                }

                // Tagging comes after conversion, so it is applied to the converted job.
                if (policies.ApplySecurityTag)
                {
                    this.secureConversion.ApplySecurityTag(job);
                }

                // On non-Windows systems the adjustment runs here, after tagging, and only when
                // the job asks for a new CUPS job and the helper agrees. On Windows it runs inside
                // ProcessConversion instead.
                if (!this.runtimeHelper.IsOSPlatform(OSPlatform.Windows)
                     && job.RequestNewCupsJob
                     && this.conversionHelper.RequestNewJob(job))
                {
                    await this.convertedJobAdjuster.AdjustJob(job, job.Policies.ConvertToMono, job.Policies.ConvertToDuplex, cToken);
                }
            }
            catch (Exception e)
            {
                // An exception from any stage is handed to the handler instead of being rethrown
                // here. The finally block still runs afterwards.
                await this.offlineModeHandler.Handle(job, e, false, false, cToken);
            }
            finally
            {
                // Sits in finally, so a job whose policies require auditing is audited even when
                // conversion failed.
                if (job.Policies.AuditJob)
                {
                    this.auditing.AuditJob(job);
                }

                // Temporary conversion files are removed only on non-Windows systems, and this
                // happens even after a failure.
                if (!this.runtimeHelper.IsOSPlatform(OSPlatform.Windows))
                {
                    this.conversionHelper.RemoveTemporaryConversionFile(job);
                }
            }
        }

        private async Task ProcessConversion(PrintJob job, CancellationToken cToken)
        {
            if (this.runtimeHelper.IsOSPlatform(OSPlatform.Windows))
            {
                // The adjustment runs only when the library returns true.
                if (this.conversionLib.ProcessConversion(job, job.Policies.ConvertToMono, job.Policies.ConvertToDuplex))
                {
                    await this.convertedJobAdjuster.AdjustJob(job, job.Policies.ConvertToMono, job.Policies.ConvertToDuplex, cToken);
                }
            }
            else
            {
                this.cupsJobConversion.ConvertCupsJob(job);
            }
        }
    }
}
