/*
 * Windows side of local secure print. RetainJob encrypts the spooled job's file into the billing
 * folder under its retention id and then deletes the job from the Windows queue. ReleaseJob loads
 * the billing data, decrypts the stored file, picks the target printer by IP from the printer
 * cache or falls back to contingency mode, registers the job under a fresh random id with the
 * released jobs manager, and resubmits the decrypted file as a new print job. The encrypted and
 * decrypted files are deleted after the attempt, whether or not it succeeds.
 */
using System.Security.Cryptography;
using CalleNix.Domain.Commons;
using CalleNix.Domain.Commons.Crypto;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Defaults;
using CalleNix.Domain.ExternalServices.WinSpool;
using CalleNix.Domain.Models;
using Vanara.PInvoke;
using IFile = CalleNix.Domain.Commons.IFile;
using CalleNix.Domain.Models.ReleaserModels;
using CalleNix.Domain.Features.PrinterMonitoring;
using Serilog;
using CalleNix.Domain.Features.Contingency;

namespace CalleNix.Domain.Features.SecurePrint.LocalSecurePrint;

public class WinLocallyRetainedJobManager(
    IFile file,
    IKeyring keyring,
    IWinJobSetter printJobSetter,
    IPrintJobCreator printJobCreator,
    ILocallyRetainedJobInfoLoader locallyRetainedJobInfoLoader,
    IFileSystem fileSystem,
    IReleasedLocalJobsManager releasedLocalJobsManager,
    IPrintersCache cache,
    IReleaserContingencyCache contingencyCache) : ILocallyRetainedJobManager
{
    /// <summary>
    /// Number of random ids tried before a release gives up with a JobIdCollisionException.
    /// </summary>
    private const int RandomIdMaxRetriesCount = 5;

    public void RetainJob(PrintJob job)
    {
        //move spl file to retained directory
        var bytes = file.ReadAllBytes(job.GetSPLFileName());
        var encryptedBytes = keyring.EncryptBytes((bytes));

        // ReleaseJob and the deletion processor build the same "{id}.job" path from the request's
        // JobId to find this file.
        var cryptFile = Path.Combine(ServiceDefaults.LocalSecurePrintBillingFolder, job.SecurePrint.LocalRetentionId + ".job");
        file.WriteAllBytes(cryptFile, encryptedBytes);

        //remove job from printer queue
        printJobSetter.SetStatus(uint.Parse(job.JobId), WinSpool.JOB_CONTROL.JOB_CONTROL_DELETE);
    }

    public void ReleaseJob(ReleaseJobApiInput input)
    {
        Log.Debug("Releasing locally retained job {JobId} to printer IP {PrinterIPAddress}", input.JobId, input.PrinterIPAddress);

        // Loading deletes the billing file, and throws if there is none, before any decryption is
        // attempted.
        PrintJob job = locallyRetainedJobInfoLoader.LoadRetainedJobInfo(input);

        contingencyCache.SaveToCache(input);

        var cryptFile = Path.Combine(ServiceDefaults.LocalSecurePrintBillingFolder, input.JobId + ".job");
        var decryptFile = Path.Combine(ServiceDefaults.LocalSecurePrintBillingFolder, input.JobId + ".job.out");
        DecryptJobFile(cryptFile, decryptFile);

        PrinterInfo printerFound;
        // The request's IP is compared with each cached printer's NetworkAddress by exact string
        // equality, and the first match wins.
        PrinterInfo? matchByIp = cache.GetAllCacheByName().Values.FirstOrDefault(p =>
            p.NetworkAddress == input.PrinterIPAddress);

        if (matchByIp != null)
        {
            printerFound = matchByIp;
            Log.Debug("Found printer {PrinterName} matching IP {PrinterIPAddress} for locally retained job {JobId}", printerFound.PrinterName, input.PrinterIPAddress, input.JobId);
        }
        else
        {
            // With no cached printer at that IP, the job is sent in contingency mode to the raw IP
            // and keeps the printer info it was retained with.
            job.SecurePrint.ReleaserContingencyMode = true;
            job.SecurePrint.ReleaserContingencyAddress = input.PrinterIPAddress;
            printerFound = job.PrinterInfo;
            Log.Debug("No printer found matching IP {PrinterIPAddress}. Using contingency mode for locally retained job {JobId}", input.PrinterIPAddress, input.JobId);
        }

        // The job takes a clone of the chosen printer rather than the cached instance.
        job.PrinterInfo = (PrinterInfo) printerFound.Clone();
        job.PrinterName = printerFound.PrinterName;

        try
        {
            bool inserted = false;
            // Each attempt draws an id from 0 to 99998 and tries to register the job under it; an
            // id already present in the released jobs map makes the add fail, so up to five ids
            // are tried.
            for (int i = 0; i < RandomIdMaxRetriesCount; i++)
            {
                input.JobId = RandomNumberGenerator.GetInt32(fromInclusive: 0, toExclusive: 99999);
                string jobIdString = input.JobId.ToString();

                job.JobId = jobIdString;
                inserted = releasedLocalJobsManager.AddReleasedJob(jobIdString, job);
                if (inserted) break;
            }

            if (!inserted)
            {
                throw new JobIdCollisionException($"Failed to generate a unique JobId after {RandomIdMaxRetriesCount} attempts");
            }

            // Zero-padded to five digits for the new job, e.g. 42 becomes "00042".
            var jobIdForTitle = input.JobId.ToString().PadLeft(5, '0');

            Log.Debug("Creating new print job for locally retained job {OriginalJobId} with new JobId {NewJobId}", input.JobId, job.JobId);
            // The decrypted file is printed to the chosen printer name, with the releaser marker
            // and padded id passed as separate arguments; the id of the new queue job is only
            // logged.
            printJobCreator.CreateNewJob(decryptFile, job.JobTitle, job.OriginatingHost,
                job.UserName,
                job.PrinterName, job.Copies, job.Duplex, out string newJobId, ServiceDefaults.TORRELIOReleaserJob, jobIdForTitle);
            Log.Debug("New print job created with JobId {NewJobId} for locally retained job {OriginalJobId}", newJobId, input.JobId);
        }
        finally
        {
            // Runs even when printing throws, so the decrypted copy does not stay on disk.
            fileSystem.DeleteFile(cryptFile);
            fileSystem.DeleteFile(decryptFile);
        }
    }



    /// <summary>
    /// Writes the decrypted bytes beside the encrypted file under a ".job.out" name; deleting both
    /// is left to the caller.
    /// </summary>
    private void DecryptJobFile(string cryptFile, string decryptFile)
    {
        var bytes = file.ReadAllBytes(cryptFile);
        var decryptedBytes = keyring.DecryptBytes(bytes);
        file.WriteAllBytes(decryptFile, decryptedBytes);
    }
}
