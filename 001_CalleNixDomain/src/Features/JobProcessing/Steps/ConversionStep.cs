/*
 * Applies the policies that change a job's content, in a fixed order: advanced settings, optional
 * conversions that need a user choice, toner saving, mono or duplex conversion, the security tag
 * and, off Windows, a request for a new CUPS job. Any exception goes to the offline mode handler
 * rather than straight to the caller. Auditing and, off Windows, temporary file cleanup run in the
 * finally block whether or not a step failed.
 */
using CalleNix.Domain.Commons;
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Features.Auditing;
using CalleNix.Domain.Features.Policies.Conversion;
using CalleNix.Domain.Features.Settings;
using CalleNix.Domain.Models;
using System.Runtime.InteropServices;

namespace CalleNix.Domain.Features.JobProcessing.Steps;

public class ConversionStep(IConversionLib conversionLib, IConvertedJobAdjuster convertedJobAdjuster, ISecurityTag secureConversion,
                            IEcoToner ecoToner, IOfflineModeHandler offlineModeHandler, IRuntimeHelper runtimeHelper,
                            ICupsJobConversion cupsJobConversion, IConversionHelper conversionHelper,
                            IAuditing auditing) : IConversionStep
{
    public async Task ExecuteStep(PrintJob job, CancellationToken cToken)
    {
        try
        {
            JobContext.Logger.Information("Executing conversion step");
            PrintJobPolicyInfo policies = job.Policies;
            conversionHelper.ProcessAdvancedSettings(job);
            if (policies.MonoRequiresUserAction || policies.DuplexRequiresUserAction)
            {
                await conversionHelper.ProcessOptionalConversion(job, policies, cToken);
            }
            if (policies.SaveTonerRuleEnabled)
            {
                ecoToner.ProcessEconomy(job, cToken);
            }
            if (job.HasConversion)
            {
                await ProcessConversion(job, cToken);
            }
            if (policies.ApplySecurityTag)
            {
                secureConversion.ApplySecurityTag(job);
            }
            // Off Windows, when the job asks for a new CUPS job and RequestNewJob returns true,
            // the new job is adjusted with the mono and duplex policy values.
            if (!runtimeHelper.IsOSPlatform(OSPlatform.Windows) && job.RequestNewCupsJob)
            {
                if (conversionHelper.RequestNewJob(job))
                {
                    await convertedJobAdjuster.AdjustJob(job, job.Policies.ConvertToMono, job.Policies.ConvertToDuplex, cToken);
                }
            }
        }
        catch (Exception e)
        {
            await offlineModeHandler.Handle(job, e, exceptionOnAgent: false, localSecurePrint: false, cToken: cToken);
        }
        finally
        {
            // This runs after success and after a handled failure, so an audited job is recorded
            // even when conversion failed.
            if (job.Policies.AuditJob)
            {
                auditing.AuditJob(job);
            }
            if (!runtimeHelper.IsOSPlatform(OSPlatform.Windows))
            {
                conversionHelper.RemoveTemporaryConversionFile(job);
            }
        }
    }
    /// <summary>
    /// On Windows, the library's return value decides whether the converted job is adjusted. Off
    /// Windows, the CUPS conversion runs with no adjustment afterward.
    /// </summary>
    private async Task ProcessConversion(PrintJob job, CancellationToken cToken)
    {
        if (runtimeHelper.IsOSPlatform(OSPlatform.Windows))
        {
            if (conversionLib.ProcessConversion(job, job.Policies.ConvertToMono, job.Policies.ConvertToDuplex))
            {
                await convertedJobAdjuster.AdjustJob(job, job.Policies.ConvertToMono, job.Policies.ConvertToDuplex, cToken);
            }
        }
        else
        {
            cupsJobConversion.ConvertCupsJob(job);
        }
    }
}
