/*
 * Turns a release request for a locally retained job into a PrintJob ready to print. It reads the
 * job's encrypted billing record, deletes that record, and overlays the releaser's choices onto
 * the job: duplex, mono, security stamp, toner saving, quota transaction and chargeback target.
 * JobProcessException is raised if the ID does not resolve to a file directly inside the local
 * secure-print billing folder, or if the file deserializes to null.
 */
using System;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Commons;
using CalleNix.Domain.Defaults;
using CalleNix.Domain.Features.PrintJobBilling;
using CalleNix.Domain.Models;
using CalleNix.Domain.Models.ReleaserModels;

namespace CalleNix.Domain.Features.SecurePrint
{
    public class LocallyRetainedJobInfoLoader : ILocallyRetainedJobInfoLoader
    {
        private readonly IBillingLister billingLister;
        private readonly IFileSystem fs;

        public LocallyRetainedJobInfoLoader(IBillingLister billingLister, IFileSystem fs)
        {
            this.billingLister = billingLister;
            this.fs = fs;
        }

        /// <summary>
        /// Loads the retained job information from a local file.
        /// </summary>
        /// <param name="input">The release job input.</param>
        /// <returns>The loaded print job.</returns>
        /// <exception cref="JobProcessException">Thrown when there is no retained job with the specified ID.</exception>
        public PrintJob LoadRetainedJobInfo(ReleaseJobApiInput input)
        {
            // This matches the name BillingWriter gives locally retained jobs: the job ID plus
            // .billing, with no timestamp.
            string file = Path.Combine(ServiceDefaults.LocalSecurePrintBillingFolder, $"{input.JobId}.billing");
            // An ID carrying path parts, such as "..\x" or a subfolder, resolves outside the
            // folder or one level below it. Such an ID is rejected with the same message as a
            // missing job.
            if (!IsDirectlyInsideFolder(ServiceDefaults.LocalSecurePrintBillingFolder, file))
            {
                throw new JobProcessException($"There is no retained job with id {input.JobId}");
            }

            PrintJob? job = billingLister.ReadBillingFromFile(file);
            if (job == null)
            {
                throw new JobProcessException($"There is no retained job with id {input.JobId}");
            }

            // The record is removed once it has been read, so a second release of the same ID
            // fails when it tries to read the file.
            fs.DeleteFile(file);
            job.SecurePrint.IsReleasedByReleaser = true;
            // Each flag is compared with "true" ignoring case. Any other text, including "1",
            // counts as false.
            job.Policies.ConvertToDuplex = input.ConvertToDuplex.Equals("true", StringComparison.InvariantCultureIgnoreCase);
            job.Policies.ConvertToMono = input.ConvertToMono.Equals("true", StringComparison.InvariantCultureIgnoreCase);
            job.Policies.ApplySecurityTag = input.StampLogon.Equals("true", StringComparison.InvariantCultureIgnoreCase);
            job.Quotas.DebitId = (int)input.QuotaTransactionID;
            job.Chargeback.BillingTarget = input.TargetBilling;
            job.Chargeback.AccountId = input.TargetAccountID;
            job.Policies.SavingPercentage = input.SavingPercentage;
            job.Policies.SaveTonerRuleEnabled = input.SaveTonerRuleEnabled.Equals("true", StringComparison.InvariantCultureIgnoreCase);
            return job;
        }

        /// <summary>
        /// Compares the full path of the file's parent with the full folder path, ignoring trailing
        /// separators and case. An empty folder means the current directory. Example: folder base
        /// matches base\7.billing but not base\sub\7.billing.
        /// </summary>
        private static bool IsDirectlyInsideFolder(string folder, string filePath)
        {
            string baseFolder = Path.TrimEndingDirectorySeparator(Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder));
            string fullPath = Path.GetFullPath(filePath);
            string? parent = Path.GetDirectoryName(fullPath);
            return parent != null
                && !string.IsNullOrEmpty(Path.GetFileName(fullPath))
                && string.Equals(Path.TrimEndingDirectorySeparator(parent), baseFolder, StringComparison.OrdinalIgnoreCase);
        }
    }
}
