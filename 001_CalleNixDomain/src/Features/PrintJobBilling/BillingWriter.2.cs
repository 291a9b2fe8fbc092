/*
 * Serializes a print job to indented JSON, encrypts it with the keyring and writes it to a path
 * derived from the job. Locally retained jobs go to the local secure print billing folder under
 * their local retention id; all others go to the general billing folder under their job id plus
 * their processing time.
 */
using CalleNix.Domain.Commons;
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Commons.Crypto;
using CalleNix.Domain.Defaults;
using CalleNix.Domain.Models;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace CalleNix.Domain.Features.PrintJobBilling;

public class BillingWriter : IBillingWriter
{
    private readonly IFile file;
    private readonly IKeyring keyring;
    private static readonly JsonSerializerOptions jsonOpts = new()
    {
        WriteIndented = true
    };

	public BillingWriter(IFile file, IKeyring keyring)
    {
        this.keyring = keyring;
        this.file = file;
	}

    public void WriteBilling(PrintJob billing)
    {
        string billingToJson = JsonSerializer.Serialize(billing, jsonOpts);
        string billingPath = GetBillingPath(billing);

        JobContext.Logger.Debug("Writting billing to {0}:\n{1}", billingPath, billingToJson);

        file.WriteAllBytes(billingPath, keyring.Encrypt(billingToJson));
    }

    private static string GetBillingPath(PrintJob job)
    {
        string path = job.SecurePrint.IsRetainedLocally ? job.SecurePrint.LocalRetentionId ?? "" : job.JobId ?? "";

		if (!job.SecurePrint.IsRetainedLocally)
            path += "-" + job.TimeAtProcessing.ToString("yyyy-MM-dd-HH-mm-ss", CultureInfo.InvariantCulture);

        path += ".billing";

        return Path.Combine(job.SecurePrint.IsRetainedLocally ? ServiceDefaults.LocalSecurePrintBillingFolder : ServiceDefaults.BillingFolder, path);
    }
}
