/*
 * Handles a deletion request for a locally retained job by removing the three files named by its
 * id in the local secure print billing folder: the encrypted job, its decrypted copy and its
 * billing record. Each file is deleted only if it exists, so absent files are simply skipped, and
 * the work finishes before the already-completed task is returned.
 */
using CalleNix.Domain.Commons;
using CalleNix.Domain.Defaults;
using CalleNix.Domain.Models.ReleaserModels;
using Serilog;
using System.IO;

namespace CalleNix.Domain.Features.SecurePrint.LocalSecurePrint;

public class DeletedLocalJobProcessor(IFileSystem fileSystem) : IDeletedLocalJobProcessor
{
    public Task Process(DeleteJobApiInput input, CancellationToken cToken)
    {
        Log.Information("Deletion of print job {0} has been requested by TORRELIO Print Releaser", input.JobId);

        var cryptFile = Path.Combine(ServiceDefaults.LocalSecurePrintBillingFolder, $"{input.JobId}.job");
        var decryptFile = Path.Combine(ServiceDefaults.LocalSecurePrintBillingFolder, $"{input.JobId}.job.out");
        var billingFile = Path.Combine(ServiceDefaults.LocalSecurePrintBillingFolder, $"{input.JobId}.billing");

        if (fileSystem.FileExists(cryptFile))
        {
            fileSystem.DeleteFile(cryptFile);
        }

        if (fileSystem.FileExists(decryptFile))
        {
            fileSystem.DeleteFile(decryptFile);
        }

        if (fileSystem.FileExists(billingFile))
        {
            fileSystem.DeleteFile(billingFile);
        }
        
        return Task.CompletedTask;
    }
}
