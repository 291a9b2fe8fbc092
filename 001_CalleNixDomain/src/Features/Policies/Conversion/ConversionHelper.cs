/*
 * Turns a print job into a new held job in the print queue, cleans up after that attempt, carries
 * billing over to the new job and records which conversions apply. RequestNewJob saves the job's
 * PDF to a temporary file and strips per-job timing and identity options. It then submits the file
 * through lp with a marker that holds the original job id. AdjustCupsBilling later reads that
 * marker from the new job and moves the cached billing record onto it. ProcessAdvancedSettings and
 * ProcessOptionalConversion set the conversion flags, and the SetUp*ErrorMsg methods swap success
 * alert tags for failure tags when submission fails.
 */
using System.Text.RegularExpressions;
using CalleNix.Domain.Commons;
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Defaults;
using CalleNix.Domain.Features.JobProcessing;
using CalleNix.Domain.Features.PopUps;
using CalleNix.Domain.Features.PrintJobBilling;
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.Policies.Conversion
{
    public partial class ConversionHelper : IConversionHelper
    {
        private readonly IFileSystem fileSystem;
        private readonly IBillingCache billingCache;
        private readonly IUnixProcessCaller unixProcessCaller;
        private readonly IAlertPopUp alertPopUp;
        private readonly IChmod chmod;
        private readonly IRecentlyProcessedJobs recentlyProcessedJobs;

        public ConversionHelper(IFile file, IFileSystem fileSystem, IBillingCache billingCache,
            IUnixProcessCaller unixProcessCaller, IAlertPopUp alertPopUp, IChmod chmod,
            IRecentlyProcessedJobs recentlyProcessedJobs)
        {
            this.fileSystem = fileSystem;
            this.billingCache = billingCache;
            this.unixProcessCaller = unixProcessCaller;
            this.alertPopUp = alertPopUp;
            this.chmod = chmod;
            this.recentlyProcessedJobs = recentlyProcessedJobs;
        }

       
        /// <summary>
        /// Writes the job's PDF to the path from GetTempPdfFileName, so
        /// RemoveTemporaryConversionFile later deletes the same file. It creates the folder with
        /// owner-only read/write/execute if the folder is missing, and gives the file owner-only
        /// read/write. It throws JobProcessException when there is no PDF, and returns an empty
        /// string when the path has no directory part.
        /// </summary>
        public string CreateTemporaryConversionFile(PrintJob job)
        {
            if (job.PdfDocument == null)
                throw new JobProcessException("PdfDocument is null");

            var outputFile = GetTempPdfFileName(job);
            var outputPath = Path.GetDirectoryName(outputFile);
            if (string.IsNullOrWhiteSpace(outputPath))
            {
                return string.Empty;
            }

            if (!fileSystem.DirectoryExists(outputPath))
            {
                fileSystem.CreateDirectory(outputPath);
                chmod.Set(outputPath, IChmod.ChmodPermissions.UserRead | IChmod.ChmodPermissions.UserWrite | IChmod.ChmodPermissions.UserExecute);
            }
            job.PdfDocument.Save(outputFile);
            chmod.Set(outputFile, IChmod.ChmodPermissions.UserRead | IChmod.ChmodPermissions.UserWrite);

            return outputFile;
        }
        
        /// <summary>
        /// Failures are logged, not rethrown, because this runs from RequestNewJob's finally block
        /// and an exception there would replace that method's result.
        /// </summary>
        public void RemoveTemporaryConversionFile(PrintJob job)
        {

            try
            {
                fileSystem.DeleteFile(GetTempPdfFileName(job));
            }
            catch (Exception e)
            {
                JobContext.Logger.Error("Failed to remove temporary conversion file: {0}", e.Message);
            }
        }
        
        /// <summary>
        /// Returns true only when lp reports a job id, which is stored in ConvertedCupsJobId. Any
        /// exception is logged and leads to false, and every conversion success tag is then turned
        /// into its failure tag. The temporary PDF is removed in both cases.
        /// </summary>
        public bool RequestNewJob(PrintJob job)
        {
            try
            {
                var tempOutput = CreateTemporaryConversionFile(job);
                var options = string.IsNullOrWhiteSpace(job.ConvertedJobOptions)
                    ? job.AdditionalOptions
                    : job.ConvertedJobOptions;
                // The date-time patterns must run before the time-at patterns: "time-at-creation="
                // also matches inside "date-time-at-creation=...", and running it first would
                // leave a stray "date-" behind.
                options = JobUuidRegex().Replace(options, "");
                options = DateTimeAtCreationRegex().Replace(options, "");
                options = DateTimeAtProcessingRegex().Replace(options, "");
                options = TimeAtCreationRegex().Replace(options, "");
                options = TimeAtProcessingRegex().Replace(options, "");
                //Always use single quotes
                options = options.Replace("\"", "'");
                 //Add additional inf to newly built jobs by print agent to differentiate them
                 options = options + " TORRELIOConvertedJob=" + job.JobId;
                // The new job is held indefinitely, so it is not printed as soon as it is queued.
                options += $" job-hold-until=indefinite";
                var response =
                    unixProcessCaller.CallProcess("/usr/bin/lp", $"-d {job.PrinterName} -o\"{options}\" {tempOutput}");
                // The printer name is escaped because it becomes part of the pattern. For printer
                // "Office", a response containing "Office-42" gives the job id "42".
                var jobIdPattern = Regex.Escape(job.PrinterName) + @"-([0-9]+)";
                var rx = new Regex(jobIdPattern);
                var match = rx.Match(response);
                if (!match.Success)
                {
                    throw new JobProcessException("LP returned a invalid job id: " + response);
                }

                job.ConvertedCupsJobId = match.Groups[1].ToString();
                return true;
            }
            catch (Exception e)
            {
                JobContext.Logger.Error("Error while converting job: {0}", e.Message);
            }
            finally
            {
                RemoveTemporaryConversionFile(job);
            }

            // These run only on the failure path, because a successful submission has already
            // returned from inside the try block.
            SetupSecurityTagErrorMsg(job);
            SetUpConversionMonoErrorMsg(job);
            SetUpConversionDuplexErrorMsg(job);
            return false;
        }
        
        /// <summary>
        /// Runs on the job created by RequestNewJob. It finds the marker option, reads the original
        /// job id from it, and re-keys that job's cached billing record to this job's id. It also
        /// drops the old id from the recently processed jobs. It does nothing when the marker is
        /// absent and only logs when no record is cached. ConvertedCupsJobId is cleared before
        /// saving.
        /// </summary>
        public void AdjustCupsBilling(PrintJob job)
        {           
            var jobIdPattern = "TORRELIOConvertedJob=([0-9]+)";
            var rx = new Regex(jobIdPattern);
            var match = rx.Match(job.AdditionalOptions);
            if (!match.Success)
            {
                return;
            }
            
            var jobId = match.Groups[1].ToString();
            var printJob = billingCache.GetCache(jobId);
            if (printJob == null)
            {
                JobContext.Logger.Error("Failed to adjust billing for job id: {0}", job.JobId);
                return;
            }
            
            billingCache.Remove(printJob.JobId);
            recentlyProcessedJobs.RemoveJob(printJob.JobId);
            
            printJob.JobId = job.JobId;
            printJob.ConvertedCupsJobId = string.Empty;
            
            billingCache.Save(printJob);
        }

        /// <summary>
        /// Example: JobId "57" gives "&lt;TempConversionFolder&gt;/57.tmp.pdf", so each job has its
        /// own file.
        /// </summary>
        public string GetTempPdfFileName(PrintJob job)
        {
            return Path.Combine(ServiceDefaults.TempConversionFolder, job.JobId + ".tmp" + ".pdf");
        }
        
        /// <summary>
        /// Adds the failure tag only if the success tag was present and the failure tag is not
        /// already there, then removes every copy of the success tag.
        /// </summary>
        public void SetUpConversionMonoErrorMsg(PrintJob job)
        {
            if (job.Policies.AlertMessages.Contains("@@JobConvertedToMono") &&
                !job.Policies.AlertMessages.Contains("@@MonoConversionFailed"))
            {
                job.Policies.AlertMessages.Add("@@MonoConversionFailed");
            }

            job.Policies.AlertMessages.RemoveAll(m => m == "@@JobConvertedToMono");
        }

        public void SetUpConversionDuplexErrorMsg(PrintJob job)
        {
            if (job.Policies.AlertMessages.Contains("@@JobConvertedToDuplex") &&
                !job.Policies.AlertMessages.Contains("@@DuplexConversionFailed"))
            {
                job.Policies.AlertMessages.Add("@@DuplexConversionFailed");
            }

            job.Policies.AlertMessages.RemoveAll(m => m == "@@JobConvertedToDuplex");
        }

        public void SetupSecurityTagErrorMsg(PrintJob job)
        {
            if (job.Policies.AlertMessages.Contains("@@PrintMarkEmbedded") &&
                !job.Policies.AlertMessages.Contains("@@SecurityTagFailed"))
            {
                job.Policies.AlertMessages.Add("@@SecurityTagFailed");
            }

            job.Policies.AlertMessages.RemoveAll(m => m == "@@PrintMarkEmbedded");
        }

        /// <summary>
        /// Processes advanced job settings by identifying forced-enabled features.
        /// </summary>
        /// <param name="job">The job to be processed.</param>
        public void ProcessAdvancedSettings(PrintJob job)
        {
            if (job.Settings.ForceMonoConversion && job.ColorPages > 0)
            {
                if (!job.Policies.AlertMessages.Exists(m => m == "@@JobConvertedToMono"))
                {
                    job.Policies.AlertMessages.Add("@@JobConvertedToMono");
                }

                job.Policies.ConvertToMono = true;
                job.Policies.MonoRequiresUserAction = false;
            }

            if (job.Settings.ForceDuplexConversion && (!job.Duplex && job.TotalPages > 1))
            {
                if (!job.Policies.AlertMessages.Exists(m => m == "@@JobConvertedToDuplex"))
                {
                    job.Policies.AlertMessages.Add("@@JobConvertedToDuplex");
                }

                job.Policies.ConvertToDuplex = true;
                job.Policies.DuplexRequiresUserAction = false;
            }

            if (job.Settings.ForceSecurity)
            {
                if (!job.Policies.AlertMessages.Exists(m => m == "@@PrintMarkEmbedded"))
                {
                    job.Policies.AlertMessages.Add("@@PrintMarkEmbedded");
                }

                job.Policies.ApplySecurityTag = true;
            }
        }
      

        /// <summary>
        /// Shows the alert pop-up and copies the user's mono or duplex choice into the policies,
        /// but only for conversions still marked as needing user action. Conversions that are
        /// already decided are passed as skip flags so the pop-up does not ask about them.
        /// </summary>
        public async Task ProcessOptionalConversion(PrintJob job, PrintJobPolicyInfo policies, CancellationToken cToken)
        {
            //If the alert pop up is disabled or only notifications are allowed, we skip showing the pop up
            if (!alertPopUp.ValidateNeed(job))
            {
                return;
            }

            //If the job has already been converted to mono or duplex, we skip showing the pop up for that option
            var skipMonoConversion = policies.ConvertToMono && !policies.MonoRequiresUserAction;
            var skipDuplexConversion = policies.ConvertToDuplex && !policies.DuplexRequiresUserAction;

            var popUpResult = await alertPopUp.Show(job, true, skipMonoConversion, skipDuplexConversion, cToken);
            if (popUpResult == null)
            {
                // A null result leaves every conversion flag as the host or the forced settings
                // set it.
                return;
            }

            if (policies.MonoRequiresUserAction)
            {
                policies.ConvertToMono = popUpResult.ConvertToMono;
            }

            if (policies.DuplexRequiresUserAction)
            {
                policies.ConvertToDuplex = popUpResult.ConvertToDuplex;
            }
        }

        /// <summary>
        /// Each pattern takes the option name plus everything up to the next whitespace, so an
        /// option with an empty value is removed too.
        /// </summary>
        [GeneratedRegex("job-uuid=[^\\s]*")]
        private static partial Regex JobUuidRegex();

        [GeneratedRegex("date-time-at-creation=[^\\s]*")]
        private static partial Regex DateTimeAtCreationRegex();

        [GeneratedRegex("date-time-at-processing=[^\\s]*")]
        private static partial Regex DateTimeAtProcessingRegex();

        [GeneratedRegex("time-at-creation=[^\\s]*")]
        private static partial Regex TimeAtCreationRegex();

        [GeneratedRegex("time-at-processing=[^\\s]*")]
        private static partial Regex TimeAtProcessingRegex();
    }
}
