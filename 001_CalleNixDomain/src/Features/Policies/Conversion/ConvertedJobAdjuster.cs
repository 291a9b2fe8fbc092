/*
 * After a job has been converted to mono or duplex, updates its page counts, gives back the quota
 * debited for it and requests a new debit from the host. The new host result then updates printer
 * quotas and the job's quota data. If the host now denies the job, JobBlockedException is thrown.
 */
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.ExternalServices.Host;
using CalleNix.Domain.Features.Quotas;
using CalleNix.Domain.Models;
using Serilog;

namespace CalleNix.Domain.Features.Policies.Conversion;

public class ConvertedJobAdjuster : IConvertedJobAdjuster
{
    private readonly IReversalQuotas reversalQuotas;
    private readonly IHostPrintCall hostPrintCall;

    public ConvertedJobAdjuster(IReversalQuotas reversalQuotas, IHostPrintCall hostPrintCall)
    {
        this.reversalQuotas = reversalQuotas;
        this.hostPrintCall = hostPrintCall;
    }

    /// <summary>
    /// Example: 3 colour and 2 mono pages converted to mono become 5 mono and 0 colour. The job is
    /// returned unchanged, and the host is not called, when neither flag is set.
    /// </summary>
    public async Task<PrintJob> AdjustJob(PrintJob job, bool convertedToMono, bool convertedToDuplex, CancellationToken cToken)
    {
        if (!convertedToMono && !convertedToDuplex)
        {
            return job;
        }
        if (convertedToMono)
        {
            JobContext.Logger.Debug("Job has been converted to mono. Adjusting the billing");
            job.MonoPages += job.ColorPages;
            job.ColorPages = 0;
            job.LastPageIsColor = false;
        }

        if (convertedToDuplex)
        {
            JobContext.Logger.Debug("Job has been converted to duplex. Adjusting the billing");
            job.Duplex = true;
        }
        
        JobContext.Logger.Debug("The billing has been changed due to the mono/duplex conversion, returning quotas");
        // The old debit is returned before the new print call, so the job is not charged twice.
        await reversalQuotas.ReturnQuotas(0, job, cToken);
        
        JobContext.Logger.Debug("Requesting a new quota debit with the updated billing");
        var printResult =  await hostPrintCall.PrintCall(job, cToken);
        job.AdjustPrinterQuotas(printResult);
        LoadAdjustmentResult(printResult, job);
        return job;
    }

    /// <summary>
    /// Throws JobProcessException when the result is null or empty. Otherwise it reads only the
    /// first authorization. When that authorization is not Denied, only quota data is loaded. On
    /// Denied, the full result is loaded and the policy id is copied into CancellationId before the
    /// job is blocked.
    /// </summary>
    private static void LoadAdjustmentResult(HostPrintResult printResult, PrintJob job)
    {
        if (printResult == null || printResult.JobAuthorizationList.Count == 0)
        {
            throw new JobProcessException("Invalid job authorization result");
        }

        var jobAuthorization = printResult.JobAuthorizationList[0];
        if (jobAuthorization.PolicyAllowance != PolicyAllowance.Denied)
        {
            HostPrintResultLoader.LoadQuotaInfo(job, jobAuthorization);
            return;
        }

        Log.Information("Quota adjustment resulted in a blocked job");
        job.LoadPrintResult(printResult);
        job.Policies.CancellationId = job.Policies.PolicyId;
        throw new JobBlockedException($"Job blocked by policy with id {job.Policies.CancellationId}");
    }
}
