/*
 * Returns quota that was debited for a job that was not fully printed. It sends the host a
 * cancel-job request carrying the job's debit ID and the pages not yet printed. Jobs whose DebitId
 * is 0 are returned untouched. The request is built from a clone of the job, and a failed request
 * is only logged. BillingCache calls this with 0 printed pages for jobs that expired unconfirmed.
 */
using System.Text.Json;
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.ExternalServices.Host;
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.Quotas
{
    public class ReversalQuotas : IReversalQuotas
    {
        private readonly IHostHttpClient hostHttpClient;

        public ReversalQuotas(IHostHttpClient hostHttpClient)
        {
            this.hostHttpClient = hostHttpClient;
        }

        public async Task<PrintJob> ReturnQuotas(
            uint printedPages,
            PrintJob job,
            CancellationToken cToken
        )
        {
            if (job.Quotas.DebitId == 0)
            {
                // No need of agent intervention this time. HOST should discharge once the job is printed in the last device after the company
                // logon (if needed)
                return job;
            }

            JobContext.Logger.Information("Returning quotas. Debit ID: {0}", job.Quotas.DebitId);
            try
            {
                PrintJob printJobAdjust = (PrintJob)job.Clone();

                printJobAdjust = AdjustPrintedPages(printedPages, printJobAdjust);
                string[] cancelJobParams = {
                    "",
                    printJobAdjust.Quotas.DebitId.ToString(),
                    JsonSerializer.Serialize(HostAccessJobInfo.CreateFromJob(printJobAdjust))
                };

                await hostHttpClient.CancelJob(cancelJobParams, cToken);
            }
            catch (Exception ex)
            {
                JobContext.Logger.Error("Failed to return quotas: {0}", ex);
            }

            // The debit ID is cleared after both success and failure, so a repeat call for this
            // job stops at the DebitId check.
            job.Quotas.DebitId = 0;
            return job;
        }

        private static PrintJob AdjustPrintedPages(uint printedPages, PrintJob job)
        {
            // This counts the pages still unprinted, floored at zero. Example: 3 color plus 7 mono
            // with 4 printed leaves 6. Since 6 is more than 3, color becomes 0 and mono becomes 7
            // - 3 = 4. With 8 printed, 2 remain, so color becomes 1 and mono stays 7.
            int pagesWaitingForPrint = (int)(job.ColorPages + job.MonoPages - printedPages);

            pagesWaitingForPrint = Math.Max(0, pagesWaitingForPrint);

            if (pagesWaitingForPrint > job.ColorPages)
            {
                pagesWaitingForPrint -= job.ColorPages;
                job.ColorPages = 0;
                job.MonoPages -= pagesWaitingForPrint;
            }
            else
            {
                job.ColorPages -= pagesWaitingForPrint;
            }
            return job;
        }
    }
}
