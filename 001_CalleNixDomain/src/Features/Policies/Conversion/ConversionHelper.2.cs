/*
 * Converts a print job by resubmitting it. RequestNewJob saves the job's PDF to a temporary file
 * named from the job, rebuilds the option string and passes both to the external process named by
 * ServiceDefaults.Lp, then stores the job id that process reports; the temp file is deleted
 * afterward. On failure, the alerts for applied conversions are swapped for failure alerts.
 * AdjustCupsBilling later moves the original job's cached billing entry onto the resubmitted job,
 * finding it through the id tag that RequestNewJob appended. ProcessAdvancedSettings and
 * ProcessOptionalConversion set the mono, duplex and security-tag flags from forced settings and
 * from the user's pop-up choice.
 */
using CalleNix.Domain.Commons;
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Defaults;
using CalleNix.Domain.Features.JobProcessing;
using CalleNix.Domain.Features.PopUps;
using CalleNix.Domain.Features.PrintJobBilling;
using CalleNix.Domain.Models;
using System.Text.RegularExpressions;

namespace CalleNix.Domain.Features.Policies.Conversion;

/// <inheritdoc/>
public partial class ConversionHelper(IFile file, IFileSystem fileSystem, IBillingCache billingCache, IUnixProcessCaller unixProcessCaller, IAlertPopUp alertPopUp, IChmod chmod, IRecentlyProcessedJobs recentlyProcessedJobs) : IConversionHelper
{
    private readonly IFileSystem fileSystem = fileSystem;
    private readonly IBillingCache billingCache = billingCache;
    private readonly IUnixProcessCaller unixProcessCaller = unixProcessCaller;
    private readonly IAlertPopUp alertPopUp = alertPopUp;
    private readonly IChmod chmod = chmod;
    private readonly IRecentlyProcessedJobs recentlyProcessedJobs = recentlyProcessedJobs;

    /// <summary>
    /// The five patterns strip per-job identifiers and timestamps from the option string, each key
    /// together with its value up to the next whitespace.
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

    /// <inheritdoc/>
    public string CreateTemporaryConversionFile(PrintJob job)
    {
        if (job.PdfDocument == null)
        {
            throw new JobProcessException("PdfDocument is null");
        }

        // The path depends only on JobId, so RemoveTemporaryConversionFile can rebuild it without
        // the caller passing it back.
        string tmpFilePath = GetTempPdfFileName(job);
        string? tmpFolder = Path.GetDirectoryName(tmpFilePath);
        if (string.IsNullOrWhiteSpace(tmpFolder))
        {
            // With no directory part there is nowhere to save, and the empty string is the only
            // signal the caller gets.
            return string.Empty;
        }

        if (!fileSystem.DirectoryExists(tmpFolder))
        {
            fileSystem.CreateDirectory(tmpFolder);
            // A newly created folder is limited to owner read, write and execute; an existing
            // folder keeps its current permissions.
            chmod.Set(tmpFolder, IChmod.ChmodPermissions.UserRead | IChmod.ChmodPermissions.UserWrite | IChmod.ChmodPermissions.UserExecute);
        }

        job.PdfDocument.Save(tmpFilePath);
        // The saved file is limited to owner read and write.
        chmod.Set(tmpFilePath, IChmod.ChmodPermissions.UserRead | IChmod.ChmodPermissions.UserWrite);

        return tmpFilePath;
    }

    /// <inheritdoc/>
    public void RemoveTemporaryConversionFile(PrintJob job)
    {
        try
        {
            fileSystem.DeleteFile(GetTempPdfFileName(job));
        }
        catch (Exception e)
        {
            // Deletion failures are only logged, so the cleanup in RequestNewJob's finally block
            // does not replace that method's result.
            JobContext.Logger.Error(e, "Failed to remove temporary conversion file");
        }
    }


    /// <inheritdoc/>
    public bool RequestNewJob(PrintJob job)
    {
        try
        {
            string filePath = CreateTemporaryConversionFile(job);

            // Options from an earlier conversion take precedence over the job's original options.
            var args = string.IsNullOrWhiteSpace(job.ConvertedJobOptions) ? job.AdditionalOptions : job.ConvertedJobOptions;
            args = JobUuidRegex().Replace(args, "");
            // The date-time patterns must run before the plain time patterns, because
            // "time-at-creation=" is the tail of "date-time-at-creation="; the reverse order would
            // leave a stray "date-" behind. Example: "copies=2 date-time-at-creation=X" becomes
            // "copies=2 ".
            args = DateTimeAtCreationRegex().Replace(args, "");
            args = DateTimeAtProcessingRegex().Replace(args, "");
            args = TimeAtCreationRegex().Replace(args, "");
            args = TimeAtProcessingRegex().Replace(args, "");
            // The whole option string is wrapped in double quotes on the command line below, so
            // embedded double quotes become single quotes to keep it a single argument.
            args = args.Replace("\"", "'");
            // AdjustCupsBilling later matches this tag carrying the source JobId.
            // job-hold-until=indefinite asks for the new job to be held rather than printed on
            // submission.
            args += $" {ServiceDefaults.TORRELIOConvertedJob}={job.JobId}";
            args += " job-hold-until=indefinite";

            string result = unixProcessCaller.CallProcess(ServiceDefaults.Lp, $"-d {job.PrinterName} -o\"{args}\" {filePath}");
            // The new id is the run of digits after the escaped printer name and a dash; for
            // printer "Office", output containing "Office-57" gives "57". Without a match, no id
            // is stored and the call fails.
            var calledPrinterWithJobId = new Regex(Regex.Escape(job.PrinterName) + "-([0-9]+)");
            var matchNewId = calledPrinterWithJobId.Match(result);

            if (!matchNewId.Success)
            {
                throw new JobProcessException("LP returned a invalid job id: " + result);
            }

            job.ConvertedCupsJobId = matchNewId.Groups[1].ToString();
        }
        catch (Exception e)
        {
            JobContext.Logger.Error(e, "Error while converting job");
            // Any failure, including a missing PDF or unmatched output, turns the
            // applied-conversion alerts into failure alerts and returns false instead of throwing.
            SetupSecurityTagErrorMsg(job);
            SetUpConversionMonoErrorMsg(job);
            SetUpConversionDuplexErrorMsg(job);
            return false;
        }
        finally
        {
            // The temp file is removed whether or not the submission succeeded.
            RemoveTemporaryConversionFile(job);
        }

        return true;
    }

    /// <summary>
    /// Adjust billing for the converted job
    /// </summary>
    /// <param name="job">Print job instance</param>
    public void AdjustCupsBilling(PrintJob job)
    {
        // The resubmitted job carries TORRELIOConvertedJob=<original id> in its options; if that
        // tag is absent, or the id is not all digits, nothing is adjusted.
        var matchOldId = new Regex(ServiceDefaults.TORRELIOConvertedJob + "=([0-9]+)");

        var matchOlder = matchOldId.Match(job.AdditionalOptions); //Try to match "TORRELIOConvertedJob=" followed by id (0~999999+)

        if (!matchOlder.Success)
        {
            return;
        }

        string oldId = matchOlder.Groups[1].ToString(); //Result for group 1 of match

        var oldJob = billingCache.GetCache(oldId);

        if (oldJob == null)
        {
            JobContext.Logger.Error("Failed to adjust billing for job id: {0}", job.JobId);
            return;
        }

        // The cached entry is re-keyed: it is removed under the original id, stripped of its
        // conversion link and saved under the new job's id, so billing follows the resubmitted
        // job. The original id is also dropped from the recently processed list.
        billingCache.Remove(oldJob.JobId);

        recentlyProcessedJobs.RemoveJob(oldJob.JobId);

        oldJob.JobId = job.JobId;
        oldJob.ConvertedCupsJobId = string.Empty;

        billingCache.Save(oldJob);
    }

    /// <inheritdoc/>
    public string GetTempPdfFileName(PrintJob job)
    {
        return Path.Combine(ServiceDefaults.TempConversionFolder, job.JobId + ".tmp.pdf");
    }

    /// <inheritdoc/>
    public void SetUpConversionMonoErrorMsg(PrintJob job)
    {
        // Swaps the applied alert for its failure alert. The failure alert is added at most once,
        // and only when the applied alert was present; every copy of the applied alert is then
        // removed.
        if (job.Policies.AlertMessages.Contains(GlobalizationConstants.JobConvertedToMono) && !job.Policies.AlertMessages.Contains(GlobalizationConstants.MonoConversionFailed))
        {
            job.Policies.AlertMessages.Add(GlobalizationConstants.MonoConversionFailed);
        }

        job.Policies.AlertMessages.RemoveAll(m => m == GlobalizationConstants.JobConvertedToMono);
    }

    /// <inheritdoc/>
    public void SetUpConversionDuplexErrorMsg(PrintJob job)
    {
        // Same swap as the mono case, for the duplex alert.
        if (job.Policies.AlertMessages.Contains(GlobalizationConstants.JobConvertedToDuplex) && !job.Policies.AlertMessages.Contains(GlobalizationConstants.DuplexConversionFailed))
        {
            job.Policies.AlertMessages.Add(GlobalizationConstants.DuplexConversionFailed);
        }

        job.Policies.AlertMessages.RemoveAll(m => m == GlobalizationConstants.JobConvertedToDuplex);
    }

    /// <inheritdoc/>
    public void SetupSecurityTagErrorMsg(PrintJob job)
    {
        // Same swap as the mono case, for the security-tag alert.
        if (job.Policies.AlertMessages.Contains(GlobalizationConstants.PrintMarkEmbedded) && !job.Policies.AlertMessages.Contains(GlobalizationConstants.SecurityTagFailed))
        {
            job.Policies.AlertMessages.Add(GlobalizationConstants.SecurityTagFailed);
        }

        job.Policies.AlertMessages.RemoveAll(m => m == GlobalizationConstants.PrintMarkEmbedded);
    }

    /// <inheritdoc/>
    public void ProcessAdvancedSettings(PrintJob job)
    {
        // Forced conversions are applied without asking the user: mono only when there are colour
        // pages, and duplex only for a simplex job with more than one page. Each alert is added
        // once.
        if (job.Settings.ForceMonoConversion && job.ColorPages > 0)
        {
            if (!job.Policies.AlertMessages.Exists(m => m == GlobalizationConstants.JobConvertedToMono))
            {
                job.Policies.AlertMessages.Add(GlobalizationConstants.JobConvertedToMono);
            }
            job.Policies.ConvertToMono = true;
            job.Policies.MonoRequiresUserAction = false;
        }

        if (job.Settings.ForceDuplexConversion && !job.Duplex && job.TotalPages > 1)
        {
            if (!job.Policies.AlertMessages.Exists(m => m == GlobalizationConstants.JobConvertedToDuplex))
            {
                job.Policies.AlertMessages.Add(GlobalizationConstants.JobConvertedToDuplex);
            }
            job.Policies.ConvertToDuplex = true;
            job.Policies.DuplexRequiresUserAction = false;
        }

        // The security tag is applied whenever it is forced, regardless of the page counts.
        if (job.Settings.ForceSecurity)
        {
            if (!job.Policies.AlertMessages.Exists(m => m == GlobalizationConstants.PrintMarkEmbedded))
            {
                job.Policies.AlertMessages.Add(GlobalizationConstants.PrintMarkEmbedded);
            }
            job.Policies.ApplySecurityTag = true;
        }
    }

    /// <inheritdoc/>
    public async Task ProcessOptionalConversion(PrintJob job, PrintJobPolicyInfo policies, CancellationToken cToken)
    {
        // Nothing is shown or changed when the pop-up reports that it is not needed.
        if (!alertPopUp.ValidateNeed(job))
        {
            return;
        }

        // Conversions that need no user action are passed to the pop-up separately from the ones
        // awaiting a choice.
        bool noUserActionMono = policies.ConvertToMono && !policies.MonoRequiresUserAction;
        bool noUserActionDuplex = policies.ConvertToDuplex && !policies.DuplexRequiresUserAction;

        PopUpResult? alertPopUpResult = await this.alertPopUp.Show(job, includeConversion: true, noUserActionMono, noUserActionDuplex, cToken);

        // A null result leaves every flag as it was.
        if (alertPopUpResult == null)
        {
            return;
        }

        // Only conversions that waited for the user's decision take the pop-up's answer; forced or
        // automatic conversions keep their flag.
        if (policies.MonoRequiresUserAction)
        {
            policies.ConvertToMono = alertPopUpResult.ConvertToMono;
        }

        if (policies.DuplexRequiresUserAction)
        {
            policies.ConvertToDuplex = alertPopUpResult.ConvertToDuplex;
        }
    }
}
