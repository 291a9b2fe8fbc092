using CalleNix.Domain.Commons;
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Features.PopUps;
using CalleNix.Domain.Features.PopUps.Hubs;
using CalleNix.Domain.Models;
using CalleNix.Domain.Models.ReleaserModels;
using CalleNix.Domain.Models.Settings;
using System.Text;
using System.Text.Json;

namespace CalleNix.Domain.Features.JobProcessing.Steps
{
    /// <summary>
    /// Handles the output phase for secure print jobs, processing .nro files from the print releaser.
    /// </summary>
    public class SecurePrintOutputStep : ISecurePrintOutputStep
    {
        private readonly IFileSystem fileSystem;
        private readonly IFile file;
        private readonly IConversionStep conversionStep;
        private readonly Microsoft.Extensions.Options.IOptionsMonitor<AgentSettings> agentSettings;
        private readonly IPublicPopUpsClients publicPopUpsClients;

        private static readonly JsonSerializerOptions jsonOptions = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
            WriteIndented = true
        };

        /// <summary>Initializes the instance with file system and conversion service dependencies.</summary>
        public SecurePrintOutputStep(IFileSystem fileSystem, IFile file, IConversionStep conversionStep, Microsoft.Extensions.Options.IOptionsMonitor<AgentSettings> agentSettings, IPublicPopUpsClients publicPopUpsClients)
        {
            this.fileSystem = fileSystem;
            this.file = file;
            this.conversionStep = conversionStep;
            this.agentSettings = agentSettings;
            this.publicPopUpsClients = publicPopUpsClients;
        }

        /// <inheritdoc />
        public async Task<bool> ExecuteStep(PrintJob job, CancellationToken cToken)
        {
            //This validation is used in shared printer scenario to treat .spl and .nro in CUPS context
            if (fileSystem.FileExists(job.GetNroFileName()))
            {
                // GetNro deletes the .nro file after reading it, so the release data is consumed
                // only once.
                SecurePrintOutput nro = GetNro(job.GetNroFileName());
                // A release without a billing target is charged to the corporate account with
                // account id 0.
                if (nro.TargetBilling == BillingTarget.None)
                {
                    JobContext.Logger.Warning("Nro has a invalid billing target. The print job will be using a corporate account");
                    job.Chargeback.AccountId = 0;
                    job.Chargeback.BillingTarget = BillingTarget.Corporate;
                }

                SecurePrintOutputLoader.LoadReleaserOutputInfo(job, nro);
                // Set after loading the release info so the check below and PostProcessStep both
                // see this job as released.
                job.SecurePrint.IsReleasedByReleaser = true;
                CreateContingencyCacheOnStation(job, nro);
            }

            // THIS VALIDATION IS NECESSARY TO NOT BREAK THE MULTISUBMIT
            if (!job.SecurePrint.IsReleasedByReleaser)
            {
                // Jobs not released by the releaser return false so the pipeline continues
                // normally.
                return false;
            }

            JobContext.Logger.Debug("Is releaser output");
            // A released job is no longer held by the releaser or locally.
            MarkJobAsReleased(job);

            // The print job was already converted by the printer and the job does not require optional conversion.
            DisableOptionalConversion(job);
            await conversionStep.ExecuteStep(job, cToken);

            return true;
        }

        private static void MarkJobAsReleased(PrintJob job)
        {
            job.SecurePrint.IsRetainedByReleaser = false;
            job.SecurePrint.IsRetainedLocally = false;
        }

        private static void DisableOptionalConversion(PrintJob job)
        {
            job.Policies.MonoRequiresUserAction = false;
            job.Policies.DuplexRequiresUserAction = false;
        }

        private SecurePrintOutput GetNro(string fileName)
        {
            // The .nro file is read as ISO-8859-1; reading it with another encoding may change
            // non-ASCII characters.
            string fileText = file.ReadAllText(fileName, Encoding.GetEncoding("ISO-8859-1"));
            fileSystem.DeleteFile(fileName);

            JobContext.Logger.Debug("Secure print output:\n{0}", fileText);

            // A file whose JSON deserialises to null throws JobProcessException; the file has
            // already been deleted by then.
            return JsonSerializer.Deserialize<SecurePrintOutput>(fileText, jsonOptions)
                ?? throw new JobProcessException("Secure print output(.nro) is null");
        }

        private void CreateContingencyCacheOnStation(PrintJob job, SecurePrintOutput nro)
        {
            // The contingency cache is skipped only when there is neither a public address setting
            // nor a printer network address.
            if (agentSettings.CurrentValue.PublicAddress == null && 
                string.IsNullOrWhiteSpace(job.PrinterInfo.NetworkAddress))
            {
                return;
            }

            try
            {
                IPopUpUser? popupUser = publicPopUpsClients.GetUserByHostName(nro.StationName);
                if (popupUser != null)
                {
                    // When Manufacturer and Model are both null or empty the name is a single
                    // space, which counts as blank and falls back to PrinterName.
                    string queueName = job.PrinterInfo.Manufacturer + " " + job.PrinterInfo.Model;
                    if (string.IsNullOrWhiteSpace(queueName))
                    {
                        queueName = job.PrinterInfo.PrinterName;
                    }

                    // Add to the queue the network address just to prevent the case where the user releases 
                    // outside its intended device and retains after (creating cache with wrong queue/address)
                    popupUser.AddQueueToContingencyCache(queueName, job.PrinterInfo.NetworkAddress);
                }
            }
            catch (Exception ex)
            {
                // Cache creation failures are logged only, so the release itself still completes.
                JobContext.Logger.Error(ex, "Failed to create contingency cache");
            }
        }
    }
}
