using System.Security.Cryptography;
using CalleNix.Domain.Commons;
using CalleNix.Domain.Commons.Crypto;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Defaults;
using CalleNix.Domain.Features.Contingency;
using CalleNix.Domain.Models;
using CalleNix.Domain.Models.ReleaserModels;
using IFile = CalleNix.Domain.Commons.IFile;

namespace CalleNix.Domain.Features.SecurePrint.LocalSecurePrint;

public class CupsLocallyRetainedJobManager(
    IKeyring keyring,
    IFile file,
    IUnixProcessCaller unixProcessCaller,
    ILocallyRetainedJobInfoLoader locallyRetainedJobInfoLoader,
    IReleasedLocalJobsManager releasedLocalJobsManager,
    IPrintJobCreator printJobCreator,
    IFileSystem fileSystem,
    IReleaserContingencyCache contingencyCache,
    IPortUtils portUtils) : ILocallyRetainedJobManager
{
    /// <summary>
    /// Stores the job's PDF encrypted under its retention id, then cancels the CUPS job so it only
    /// exists locally.
    /// </summary>
    public void RetainJob(PrintJob job)
    {
        if (job.PdfDocument == null)
        {
            throw new JobProcessException("Unable to retain this document: PdfDocument is null");
        }

        var stream = new MemoryStream();
        job.PdfDocument.Save(stream);
        // Encryption happens before anything is written, so plain document bytes never reach the
        // retention folder.
        var bytes = keyring.EncryptBytes(stream.ToArray());

        var cryptFile =
            Path.Combine(ServiceDefaults.LocalSecurePrintBillingFolder, $"{job.SecurePrint.LocalRetentionId}.job");
        file.WriteAllBytes(cryptFile, bytes);

        // delete job from printer queue after save is done
        unixProcessCaller.CallProcess(ServiceDefaults.LpCancel, "-E -x " + job.JobId);
    }

    public void ReleaseJob(ReleaseJobApiInput input)
    {
        var job = locallyRetainedJobInfoLoader.LoadRetainedJobInfo(input);

        // Save contingency cache before modifying printer lookup to preserve original printer info
        contingencyCache.SaveToCache(input);

        // Force contingency mode for locally retained jobs: these jobs must always be sent via CUPS
        // because their content is encrypted and cannot be printed through the standard Laserjet path.
        // The printer IP from the input is used to connect directly to the printer.
        job.SecurePrint.ReleaserContingencyMode = true;
        // The contingency address is built as a CUPS URI from the job's printer and the IP
        // supplied by the releaser.
        job.SecurePrint.ReleaserContingencyAddress = portUtils.GetNewCupsUri(job.PrinterInfo, input.PrinterIPAddress);

        var cryptFile = Path.Combine(ServiceDefaults.LocalSecurePrintBillingFolder, $"{input.JobId}.job");
        var decryptFile = Path.Combine(ServiceDefaults.LocalSecurePrintBillingFolder, $"{input.JobId}.job.out");
        // The plain copy sits beside the encrypted one and is removed in the finally block
        // together with it.
        DecryptJobFile(cryptFile, decryptFile);

        try
        {
            // The release gets a new random id from 0 to 99998; unlike the Windows manager there
            // is no retry, so a collision leaves the job out of the released cache while printing
            // still goes ahead.
            input.JobId = RandomNumberGenerator.GetInt32(fromInclusive: 0, toExclusive: 99999);
            releasedLocalJobsManager.AddReleasedJob(input.JobId.ToString(), job);

            // The padded id heads the title, separated by the releaser marker, so the job can be
            // matched back when it reaches the queue.
            var jobIdForTitle = input.JobId.ToString().PadLeft(5, '0');
            printJobCreator.CreateNewJob(decryptFile,
                $"{jobIdForTitle}¬{ServiceDefaults.TORRELIOReleaserJob}¬{job.JobTitle}",
                job.OriginatingHost, job.UserName, job.PrinterName, job.Copies, job.Duplex,
                out _, "", "");
        }
        finally
        {
            // Both files are deleted even when printing fails, so a failed release cannot be
            // retried from local storage.
            fileSystem.DeleteFile(cryptFile);
            fileSystem.DeleteFile(decryptFile);
        }
    }

    private void DecryptJobFile(string cryptFile, string decryptFile)
    {
        var bytes = file.ReadAllBytes(cryptFile);
        var decryptedBytes = keyring.DecryptBytes(bytes);
        file.WriteAllBytes(decryptFile, decryptedBytes);
    }
}
