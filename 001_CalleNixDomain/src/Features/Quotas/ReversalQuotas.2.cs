/*
 * Returns debited quotas for a print job to the host. A job with a nonzero debit id is cloned, and
 * the clone's page counts are cut down to the pages actually printed. The clone is then sent with
 * the debit id as JSON through CancelJob, and the debit id is zeroed so that later calls return
 * early.
 */
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.ExternalServices.Host;
using CalleNix.Domain.Models;
using System;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace CalleNix.Domain.Features.Quotas;

public class ReversalQuotas(IHostHttpClient hostHttpClient) : IReversalQuotas
{
	private readonly IHostHttpClient hostHttpClient = hostHttpClient;

	public async Task<PrintJob> ReturnQuotas(uint printedPages, PrintJob job, CancellationToken cToken)
	{
		if (job.Quotas.DebitId is 0)
			return job;

		JobContext.Logger.Information("Returning quotas. Debit ID: {0}", job.Quotas.DebitId);
		try
		{
			PrintJob jobCopy = (PrintJob)job.Clone();
			jobCopy = AdjustPrintedPages(printedPages, jobCopy);

			HostAccessJobInfo jobStructured = HostAccessJobInfo.CreateFromJob(jobCopy);
			string[] endpointArgs = [
				"",
				jobCopy.Quotas.DebitId.ToString(),
				JsonSerializer.Serialize(jobStructured)
			];

			await hostHttpClient.CancelJob(endpointArgs, cToken);
		}
		catch (Exception e)
		{
			// Failures are logged and swallowed, and the debit id is still cleared below.
			JobContext.Logger.Error("Failed to return quotas: {0}", e);
		}

		job.Quotas.DebitId = 0;
		return job;
	}

	private static PrintJob AdjustPrintedPages(uint printedPages, PrintJob job)
	{
		// Unprinted pages come off colour first. With 3 colour, 5 mono and 2 printed, the
		// adjustment is 6, which exceeds colour, so colour becomes 0 and mono becomes 5 - 3 = 2.
		int pagesAdjustment = (int)(job.ColorPages + job.MonoPages - printedPages);
		pagesAdjustment = Math.Max(0, pagesAdjustment);

		if (pagesAdjustment > job.ColorPages)
		{
			pagesAdjustment -= job.ColorPages;
			job.ColorPages = 0;
			job.MonoPages -= pagesAdjustment;
		}
		else
		{
			job.ColorPages -= pagesAdjustment;
		}

		return job;
	}
}
