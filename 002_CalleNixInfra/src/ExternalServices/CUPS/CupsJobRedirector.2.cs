/*
 * Sends an already converted print job to another CUPS queue through the lp command, then records
 * the CUPS job id that lp reports with the contingency jobs manager. Both redirect methods take
 * the same path. Each writes the job's PDF to a per-job temp file, strips per-job attributes from
 * the options, runs lp, parses the id from its output and registers it. A finally block then
 * deletes the temp file. They differ only on failure: RedirectJob logs and rethrows, while
 * RedirectJobByAddress logs and returns false.
 */
using CalleNix.Domain.Commons;
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Defaults;
using CalleNix.Domain.Features.Contingency;
using CalleNix.Domain.Models;
using System.Text.RegularExpressions;

namespace CalleNix.Infra.ExternalServices.CUPS;

public partial class CupsJobRedirector : IJobRedirector
{
    private readonly IUnixProcessCaller unixProcessCaller;
    private readonly IFileSystem fs;
    private readonly IChmod chmod;
    private readonly IContingencyJobsManager contingencyJobsManager;

    public CupsJobRedirector(
        IUnixProcessCaller unixProcessCaller,
        IFileSystem fs,
        IChmod chmod,
        IContingencyJobsManager contingencyJobsManager)
    {
        this.unixProcessCaller = unixProcessCaller;
        this.fs = fs;
        this.chmod = chmod;
        this.contingencyJobsManager = contingencyJobsManager;
    }

    public void RedirectJob(PrintJob job, string redirectPrinter)
    {
        try
        {
            var fileName = CreateTempPdf(job);
            // Converted options take precedence; the raw additional options are used only when the
            // converted ones are null or whitespace.
            var options = string.IsNullOrWhiteSpace(job.ConvertedJobOptions) ? job.AdditionalOptions : job.ConvertedJobOptions;
            // The job uuid and the creation and processing times are removed so they are not
            // passed on to the new queue. The date-time patterns must run before the time
            // patterns, because time-at-creation=... also matches inside date-time-at-creation=...
            // and would leave a dangling date- token.
            options = JobUuidRegex().Replace(options, "");
            options = DateTimeAtCreationRegex().Replace(options, "");
            options = DateTimeAtProcessingRegex().Replace(options, "");
            options = TimeAtCreationRegex().Replace(options, "");
            options = TimeAtProcessingRegex().Replace(options, "");
            // The options are wrapped in double quotes in the lp arguments, so inner double quotes
            // become single quotes to keep the argument in one piece.
            options = options.Replace("\"", "'");
            var args = $"-d {redirectPrinter} -o\"{options}\" {fileName}";
            var resultString = this.unixProcessCaller.CallProcess(ServiceDefaults.Lp, args);
            // The printer name is escaped so it is matched literally; for printer Office and
            // output containing Office-42 the captured id is 42, and output without such a token
            // raises JobProcessException.
            var regex = new Regex(Regex.Escape(redirectPrinter) + "-([0-9]+)");
            var matchResult = regex.Match(resultString);
            if (!matchResult.Success)
            {
                throw new JobProcessException("LP returned a invalid job id: " + resultString);
            }

            var jobId = matchResult.Groups[1].ToString();

            contingencyJobsManager.AddRedirectJob(jobId, job);
        }
        catch (Exception e)
        {
            JobContext.Logger.Error(e, "Error redirecting job");
            // Rethrown after logging so the caller sees the failure; the finally block still
            // removes the temp file.
            throw;
        }
        finally
        {
            // Also runs when CreateTempPdf threw, so the file may never have been written;
            // RemoveTempPdfFile logs and swallows its own errors.
            RemoveTempPdfFile(job);
        }
    }


    public bool RedirectJobByAddress(PrintJob job, string printerAddress)
    {
        try
        {
            var fileName = CreateTempPdf(job);
            var options = string.IsNullOrWhiteSpace(job.ConvertedJobOptions) ? job.AdditionalOptions : job.ConvertedJobOptions;
            options = JobUuidRegex().Replace(options, "");
            options = DateTimeAtCreationRegex().Replace(options, "");
            options = DateTimeAtProcessingRegex().Replace(options, "");
            options = TimeAtCreationRegex().Replace(options, "");
            options = TimeAtProcessingRegex().Replace(options, "");
            options = options.Replace("\"", "'");
            var args = $"-d {printerAddress} -o\"{options}\" {fileName}";
            var resultString = this.unixProcessCaller.CallProcess(ServiceDefaults.Lp, args);
            var regex = new Regex(Regex.Escape(printerAddress) + "-([0-9]+)");
            var matchResult = regex.Match(resultString);
            if (!matchResult.Success)
            {
                throw new JobProcessException("LP returned a invalid job id: " + resultString);
            }

            var jobId = matchResult.Groups[1].ToString();

            contingencyJobsManager.AddRedirectJob(jobId, job);
            return true;
        }
        catch (Exception e)
        {
            // Unlike RedirectJob, any failure here is only logged and reported through the false
            // return.
            JobContext.Logger.Error(e, "Error redirecting job by address");
        }
        finally
        {
            RemoveTempPdfFile(job);
        }

        return false;
    }

    /// <summary>
    /// Rejects jobs without a PDF document, creates the temp directory with user read/write/execute
    /// permission when it is missing, saves the PDF under the job id and applies the same
    /// permission to the file before returning its path.
    /// </summary>
    private string CreateTempPdf(PrintJob job)
    {
        if (job.PdfDocument == null)
        {
            throw new JobProcessException("PdfDocument is null");
        }

        var fileName = GetTempPdfFileName(job);
        if (string.IsNullOrWhiteSpace(Path.GetDirectoryName(fileName)))
        {
            throw new JobProcessException("Temp pdf directory is null");
        }

        if (!fs.DirectoryExists(Path.GetDirectoryName(fileName)))
        {
            fs.CreateDirectory(Path.GetDirectoryName(fileName)!);
            chmod.Set(Path.GetDirectoryName(fileName)!, IChmod.ChmodPermissions.User_ReadWriteExecute);
        }

        job.PdfDocument.Save(Path.Combine(ServiceDefaults.TempConversionFolder, job.JobId + ".tmp.pdf"));

        chmod.Set(fileName, IChmod.ChmodPermissions.User_ReadWriteExecute);

        return fileName;
    }

    /// <summary>
    /// Depends only on the job id, so CreateTempPdf and RemoveTempPdfFile agree on the path without
    /// shared state; job id 17 gives 17.tmp.pdf inside ServiceDefaults.TempConversionFolder.
    /// </summary>
    public string GetTempPdfFileName(PrintJob job)
    {
        return Path.Combine(ServiceDefaults.TempConversionFolder, job.JobId + ".tmp.pdf");
    }

    public void RemoveTempPdfFile(PrintJob job)
    {
        try
        {
            fs.DeleteFile(GetTempPdfFileName(job));
        }
        catch (Exception e)
        {
            JobContext.Logger.Error(e, "Failed to remove temporary pdf file");
        }
    }

    /// <summary>
    /// Each pattern removes a key together with its value, up to the next whitespace.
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
