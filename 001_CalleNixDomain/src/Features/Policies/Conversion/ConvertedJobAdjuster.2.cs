/*
 * Recomputes billing after a job was converted to mono or duplex. It rewrites the page counts and
 * duplex flag, returns the quota already taken, asks the host for a new debit and loads the new
 * authorization onto the job. If the re-authorization is denied, processing ends with
 * JobBlockedException.
 */
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.ExternalServices.Host;
using CalleNix.Domain.Features.Quotas;
using CalleNix.Domain.Models;
using Serilog;


namespace CalleNix.Domain.Features.Policies.Conversion;

/// <summary>
/// Implements functions to adjust a converted job quotas
/// </summary>

public class ConvertedJobAdjuster(IReversalQuotas reversalQuotas, IHostPrintCall hostPrintCall) : IConvertedJobAdjuster
{
    private readonly IReversalQuotas reversalQuotas = reversalQuotas;
    private readonly IHostPrintCall hostPrintCall = hostPrintCall;

    ///<inheritdoc/>
    public async Task<PrintJob> AdjustJob(PrintJob job, bool convertedToMono, bool convertedToDuplex, CancellationToken cToken)
    {
        //Do nothing if there are no conversions
        if (!convertedToMono && !convertedToDuplex)
        {
            return job;
        }

        //Adjust the number of pages if converting to mono
        if (convertedToMono)
        {
            JobContext.Logger.Debug("Job has been converted to mono. Adjusting the billing");
            // Colour pages are billed as mono: 3 mono and 2 colour pages become 5 mono and 0
            // colour.
            job.MonoPages += job.ColorPages;
            job.ColorPages = 0;
            job.LastPageIsColor = false;
        }

        //If converting to duplex, we need to make sure Duplex = true
        if (convertedToDuplex)
        {
            JobContext.Logger.Debug("Job has been converted to duplex. Adjusting the billing");
            job.Duplex = true;
        }

        JobContext.Logger.Debug("The billing has been changed due to the mono/duplex conversion, returning quotas");
        // Return quotas based on current job
        await this.reversalQuotas.ReturnQuotas(0, job, cToken);

        JobContext.Logger.Debug("Requesting a new quota debit with the updated billing");
        // Recalculates job quota
        var quotaResult = await this.hostPrintCall.PrintCall(job, cToken);
        job.AdjustPrinterQuotas(quotaResult);
        LoadAdjustmentResult(quotaResult, job);

        return job;
    }

    private static void LoadAdjustmentResult(HostPrintResult? printResult, PrintJob job)
    {
        // Only the first authorization entry is read; a null or empty result throws.
        if (printResult == null || printResult.JobAuthorizationList.Count == 0)
        {
            throw new JobProcessException("Invalid job authorization result");
        }
        var printJobResult = printResult.JobAuthorizationList[0];

        PolicyAllowance policyAllowance = printJobResult.PolicyAllowance;
        // When the job is not denied, only the quota fields (debit id, discounts and cost) are
        // refreshed, and policies and messages stay as they were.
        if (policyAllowance != PolicyAllowance.Denied)
        {
            HostPrintResultLoader.LoadQuotaInfo(job, printJobResult);
            return;
        }

        Log.Information("Quota adjustment resulted in a blocked job");
        // On denial the full result is loaded, so the job records the policy, its messages and the
        // block reason.
        job.LoadPrintResult(printResult);
        job.Policies.CancellationId = job.Policies.PolicyId;
        throw new JobBlockedException($"Job blocked by policy with id {job.Policies.CancellationId}");
    }
}
