/*
 * For an online job, asks the host for its print decision, applies the quotas and policies it
 * returns, then runs the conversion step and shows an alert popup when one is needed. Offline jobs
 * skip all of this. A failure in any part, including the host call, goes to the offline mode
 * handler.
 */
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.ExternalServices.Host;
using CalleNix.Domain.Features.PopUps;
using CalleNix.Domain.Features.Settings;
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.JobProcessing.Steps;

public class PolicyAndQuotasStep(IHostPrintCall hostPrintCall, IConversionStep conversionStep, IAlertPopUp alertPopUp, IOfflineModeHandler offlineModeHandler) : IPolicyAndQuotasStep
{
    public async Task ExecuteStep(PrintJob job, CancellationToken cToken)
    {
        if (job.OfflineMode)
        {
            JobContext.Logger.Information("Offline mode is enabled. Quota debit and policies will be ignored");
            return;
        }
        try
        {
            HostPrintResult hostPrintResult = await hostPrintCall.PrintCall(job, cToken);
            // Quotas are adjusted before the print result is loaded. Conversion runs after both,
            // so it sees whatever they set on the job.
            Policies.HostPrintResultLoader.AdjustPrinterQuotas(job, hostPrintResult);
            Policies.HostPrintResultLoader.LoadPrintResult(job, hostPrintResult);
            await conversionStep.ExecuteStep(job, cToken);
            if (alertPopUp.ValidateNeed(job))
            {
                await alertPopUp.Show(job, false, false, false, cToken);
            }
        }
        catch (Exception e)
        {
            await offlineModeHandler.Handle(job, e, exceptionOnAgent: false, localSecurePrint: false, cToken: cToken);
        }
    }
}
