/*
 * Stores a PrintJob as indented JSON, encrypted by the keyring, in a .billing file. Locally
 * retained jobs go to the local secure-print billing folder under just their job ID, so a later
 * write for the same job replaces the file. Other jobs go to the general billing folder, with the
 * processing time added to the name.
 */
using System.Text.Json;
using System.Globalization;
using CalleNix.Domain.Commons;
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Commons.Crypto;
using CalleNix.Domain.Defaults;
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.PrintJobBilling
{
    public class BillingWriter : IBillingWriter
    {
        private static readonly JsonSerializerOptions jsonOpts = new ()
        {
            WriteIndented = true
        };

        private readonly IFile file;
        private readonly IKeyring keyring;

        public BillingWriter(IFile file, IKeyring keyring)
        {
            this.keyring = keyring;
            this.file = file;
        }

        public void WriteBilling(PrintJob billing)
        {
            string json = JsonSerializer.Serialize(billing, jsonOpts);
            string billingPath = GetBillingPath(billing);
            JobContext.Logger.Debug("Writting billing to {0}:\n{1}", billingPath, json);

            file.WriteAllBytes(billingPath, keyring.Encrypt(json));
        }

        private static string GetBillingPath(PrintJob job)
        {
            string file = job.JobId ?? "";
            if (!job.SecurePrint.IsRetainedLocally)
            {
                // Invariant culture keeps the name the same under any locale. Example: job "42"
                // processed at 14:05:09 becomes "42-<yyyy-MM-dd>-14-05-09.billing".
                file += "-" + job.TimeAtProcessing.ToString("yyyy-MM-dd-HH-mm-ss", CultureInfo.InvariantCulture);
            }

            file += ".billing";

            return Path.Combine(
                job.SecurePrint.IsRetainedLocally ? ServiceDefaults.LocalSecurePrintBillingFolder : ServiceDefaults.BillingFolder,
                file
            );
        }
    }
}
