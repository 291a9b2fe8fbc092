/*
 * Sends a job to another CUPS printer with lp and records the new job id with the contingency
 * manager. The job's PDF is first written to a temporary file named after the job id. The option
 * string is cleaned of per-job identifiers and timestamps, and lp's output is searched for
 * '<printer>-<number>' to get the new id. Errors are logged and rethrown, and the temporary file
 * is deleted in every case.
 */
using CalleNix.Domain.Defaults;
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Commons;
using CalleNix.Domain.Models;
using CalleNix.Domain.Commons.Exceptions;
using System.Text.RegularExpressions;
using CalleNix.Domain.Features.Contingency;

namespace CalleNix.Infra.ExternalServices.CUPS;

public partial class CupsJobRedirector : IJobRedirector
{
    private readonly IUnixProcessCaller unixProcessCaller;
    private readonly IFileSystem fs;
    private readonly IChmod chmod;
    private readonly IContingencyJobsManager contingencyJobsManager;

    public CupsJobRedirector(IUnixProcessCaller unixProcessCaller, IFileSystem fs, IChmod chmod, IContingencyJobsManager contingencyJobsManager)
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
            var filePath = CreateTempPdf(job);
            // Converted options take precedence; the original CUPS options are used only when no
            // converted ones exist.
            var options = string.IsNullOrWhiteSpace(job.ConvertedJobOptions) ? job.AdditionalOptions : job.ConvertedJobOptions;

            // Removes unwanted arguments
            options = JobUuidRegex().Replace(options, "");
            // The date-time-* entries must be removed before the time-* ones, because the
            // time-at-creation pattern also matches inside 'date-time-at-creation=…' and would
            // leave a stray 'date-' fragment.
            options = DateTimeAtCreationRegex().Replace(options, "");
            options = DateTimeAtProcessingRegex().Replace(options, "");
            options = TimeAtCreationRegex().Replace(options, "");
            options = TimeAtProcessingRegex().Replace(options, "");

            // Changes quotes to '
            options = options.Replace("\"", "'");

            // All options are passed inside one double-quoted -o argument, which is why double
            // quotes in the values were turned into single quotes just above.
            var output = unixProcessCaller.CallProcess(
                "/usr/bin/lp",
                $"-d {redirectPrinter} -o\"{options}\" {filePath}"
            );
            // The printer name is escaped so that characters such as '.' or '+' in it match
            // literally; for printer 'office' and output 'request id is office-42 (1 file(s))' the
            // id is '42'.
            var quotedRedirectPrinter = Regex.Escape(redirectPrinter);
            var matcher = new Regex(quotedRedirectPrinter + "-([0-9]+)");
            var match = matcher.Match(output);
            if (!match.Success)
            {
                throw new JobProcessException("LP returned a invalid job id: " + output);
            }
            var jobOutId = match.Groups[1].ToString();
            contingencyJobsManager.AddRedirectJob(jobOutId, job);
        }
        catch (Exception ex)
        {
            JobContext.Logger.Error("Error while converting job: {0}", ex.Message);
            throw;
        }
        finally
        {
            // Runs on success and failure alike. The file name is rebuilt from the job id, so no
            // path has to survive an exception.
            RemoveTemporaryConversionFile(job);
        }
    }

    private string CreateTempPdf(PrintJob job)
    {
        if (job.PdfDocument == null)
            throw new JobProcessException("PdfDocument is null");

        var filePath = GetTempPdfFileName(job);
        var directory = Path.GetDirectoryName(filePath);

        if (string.IsNullOrWhiteSpace(directory))
            throw new JobProcessException("Temp pdf directory is null");

        // A newly created folder and the saved PDF both get the default permissions.
        if (!this.fs.DirectoryExists(directory))
        {
            this.fs.CreateDirectory(directory);
            this.chmod.Set(directory, IChmod.ChmodPermissions.DefaultFilePermissions);
        }

        job.PdfDocument.Save(filePath);
        this.chmod.Set(filePath, IChmod.ChmodPermissions.DefaultFilePermissions);

        return filePath;
    }

    public string GetTempPdfFileName(PrintJob job)
    {
        return Path.Combine(ServiceDefaults.TempConversionFolder, $"{job.JobId}.tmp.pdf");
    }

    public void RemoveTemporaryConversionFile(PrintJob job)
    {
        try
        {
            this.fs.DeleteFile(GetTempPdfFileName(job));
        }
        catch (Exception ex)
        {
            JobContext.Logger.Error("Failed to remove temporary conversion file: {0}", ex.Message);
        }
    }

    [GeneratedRegex(@"job-uuid=[^\s]*")]
    private static partial Regex JobUuidRegex();

    [GeneratedRegex(@"date-time-at-creation=[^\s]*")]
    private static partial Regex DateTimeAtCreationRegex();

    [GeneratedRegex(@"date-time-at-processing=[^\s]*")]
    private static partial Regex DateTimeAtProcessingRegex();

    [GeneratedRegex(@"time-at-creation=[^\s]*")]
    private static partial Regex TimeAtCreationRegex();

    [GeneratedRegex(@"time-at-processing=[^\s]*")]
    private static partial Regex TimeAtProcessingRegex();
}
