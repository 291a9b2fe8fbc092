/*
 * Maps print jobs onto releaser catalog requests and keeps the job's local-retention flag in step
 * with them. Adding a local job serializes a LocalSecurePrintInput, built from the job, a strong
 * name and this computer's metadata, into a one-element string array for AddDocument_v2. It marks
 * the job retained on success. Removal needs that mark plus LocalSecurePrintInfo, and it clears
 * the mark before sending the delete. Server jobs are forwarded as a ServerSecurePrintInput
 * without touching the flag.
 */
using System.Text.Json;
using CalleNix.Domain.Commons;
using CalleNix.Domain.Commons.Computer;
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.ExternalServices.Releaser;
using CalleNix.Domain.Models;
using CalleNix.Domain.Models.ReleaserModels;

namespace CalleNix.Infra.ExternalServices.Releaser;

public class TorrelioPrintReleaser : ITorrelioPrintReleaser
{
    private readonly IComputerMetaDataFactory computerMetaDataFactory;
    private readonly IStrongNameCreator strongNameCreator;
    private readonly IReleaserHttpClient releaserHttpClient;

    public TorrelioPrintReleaser(IComputerMetaDataFactory computerMetaDataFactory, IStrongNameCreator strongNameCreator, IReleaserHttpClient releaserHttpClient)
    {
        this.computerMetaDataFactory = computerMetaDataFactory;
        this.strongNameCreator = strongNameCreator;
        this.releaserHttpClient = releaserHttpClient;
    }

    public async Task<LocalSecurePrintOutput> AddLocalJobToCatalog(PrintJob job, CancellationToken cToken)
    {
        // Both factories are called once for each job added.
        var localStationPrintInput = LocalSecurePrintInput.Create(job, strongNameCreator.Create(), computerMetaDataFactory.Create());
        var param = new string[] { JsonSerializer.Serialize(localStationPrintInput) };

        var localStationPrintOutput = await releaserHttpClient.AddDocument_v2(param, cToken);

        // Only Success goes on. Any other result throws with the releaser's own description.
        if (localStationPrintOutput.Result is not ReleaserRequestResult.Success)
            throw new JobProcessException($"Error in local secure print. {localStationPrintOutput.ErrorDescription}");

        // Success means the releaser holds the document locally; that marks the job, and
        // RemoveLocalJobFromCatalog requires that mark.
        if (localStationPrintOutput.Result is ReleaserRequestResult.Success)
        {
            JobContext.Logger.Information("Job is retained locally");
            job.SecurePrint.IsRetainedLocally = true;
        }

        return localStationPrintOutput;
    }

    public async Task<LocalSecurePrintGenericResult> RemoveLocalJobFromCatalog(PrintJob job, CancellationToken cToken)
    {
        JobContext.Logger.Debug($"Deleting job from TORRELIO Print Releaser's catalog");

        // If either the retained mark or the info is missing, the method returns a Fail result
        // instead of throwing, so callers must check Result.
        if (!job.SecurePrint.IsRetainedLocally || job.SecurePrint.LocalSecurePrintInfo is null)
        {
            JobContext.Logger.Error("Can't remove the job from TORRELIO Print Releaser's catalog: Job is not retained");
            return new LocalSecurePrintGenericResult
            {
                Result = ReleaserRequestResult.Fail,
                ErrorDescription = "Job is not retained"
            };
        }

        // The parameters are positional: domain name, user name, then the releaser document ID as
        // text.
        var param = new string[] {
            job.SecurePrint.LocalSecurePrintInfo.DomainName,
            job.SecurePrint.LocalSecurePrintInfo.UserName,
            job.SecurePrint.LocalSecurePrintInfo.ReleaserDocumentID.ToString()
        };

        // The flag is cleared before the request, so it stays false even if DeleteDocument throws
        // or returns a failure result.
        job.SecurePrint.IsRetainedLocally = false;
        return await releaserHttpClient.DeleteDocument(param, cToken);
    }

    public async Task AddServerJobToCatalog(PrintJob job, CancellationToken cToken)
    {
        JobContext.Logger.Debug("Adding job to TORRELIO Print Releaser's server catalog");
        // Failures from AddServerDocument propagate as exceptions; its true result is discarded.
        await releaserHttpClient.AddServerDocument(ServerSecurePrintInput.CreateFromJob(job), cToken);
    }
}
