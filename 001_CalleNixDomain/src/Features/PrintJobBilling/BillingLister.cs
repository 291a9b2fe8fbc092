/*
 * Reads billing records back from disk. Each *.billing file at the top level of a folder is read
 * as bytes, decrypted with the keyring and deserialized from JSON into a PrintJob. This is the
 * encrypted JSON that BillingWriter produces.
 */
using System.Text.Json;
using CalleNix.Domain.Commons;
using CalleNix.Domain.Commons.Crypto;
using CalleNix.Domain.Models;
using Serilog;

namespace CalleNix.Domain.Features.PrintJobBilling
{
    public class BillingLister : IBillingLister
    {
        private readonly IKeyring keyring;
        private readonly IFileSystem fs;
        private readonly IFile file;

        public BillingLister(IKeyring keyring, IFileSystem fs, IFile file)
        {
            this.keyring = keyring;
            this.fs = fs;
            this.file = file;
        }

        public List<PrintJob> GetBillings(string billingFolder)
        {
            List<PrintJob> jobs = [];

            foreach (string filePath in fs.GetFiles(billingFolder, "*.billing", SearchOption.TopDirectoryOnly))
            {
                // If a file fails to read, decrypt or parse, the error is logged and that file is
                // skipped, so one bad file does not stop the listing. Files that deserialize to
                // null are dropped without a log entry.
                try
                {
                    PrintJob? job = ReadBillingFromFile(filePath);
                    if (job != null)
                    {
                        jobs.Add(job);
                    }
                }
                catch (Exception e)
                {
                    Log.Error("Failed to load billing {1}: {0}", filePath, e);
                }
            }

            return jobs;
        }

        public PrintJob? ReadBillingFromFile(string fileName)
        {
            byte[] encBilling = file.ReadAllBytes(fileName);
            byte[] billing = keyring.Decrypt(encBilling);
            return JsonSerializer.Deserialize<PrintJob>(billing);
        }
    }
}
