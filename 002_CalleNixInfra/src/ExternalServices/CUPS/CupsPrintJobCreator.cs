/*
 * Submits a file to a CUPS printer with the lp command and pulls the numeric job id out of lp's
 * output. CreateNewJob builds the argument string, quoting printer and file path with
 * QuoteArgument and sanitising the title with NormalizeJobTitle, then looks for
 * "<printer>-<digits>" in the output. Any failure, including output without that pattern, is
 * logged and reported as false with jobId left empty.
 */
using System.Text;
using System.Text.RegularExpressions;
using CalleNix.Domain.Commons;
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Commons.Extensions;
using CalleNix.Domain.Defaults;
using CalleNix.Domain.Features.Loggers;

namespace CalleNix.Infra.ExternalServices.CUPS;

public class CupsPrintJobCreator : IPrintJobCreator
{
    private readonly IUnixProcessCaller unixProcessCaller;

    public CupsPrintJobCreator(IUnixProcessCaller unixProcessCaller)
    {
        this.unixProcessCaller = unixProcessCaller;
    }

    public bool CreateNewJob(string printFilePath, string jobTitle, string originatingHost, 
        string userName, string redirectPrinter, int copies, bool duplex, out string jobId,
        string overrideJobTag = "", string overrideJobIdTag = "")
    {
        jobId = string.Empty;

        try
        {
            var cmdParam = $"-d {QuoteArgument(redirectPrinter)} {QuoteArgument(printFilePath)} ";

            if (duplex)
            {
                cmdParam += $" -o sides=two-sided-long-edge";
            }

            if (copies > 1)
            {
                cmdParam += $" -n {copies}";
            }

            // The title is wrapped in plain quotes without QuoteArgument because NormalizeJobTitle
            // leaves no quote or backslash in it.
            cmdParam += " -t \"" + NormalizeJobTitle(jobTitle) + "\"";
            var dataProcessCaller = unixProcessCaller.CallProcess(ServiceDefaults.Lp, cmdParam);

            // Regex.Escape keeps printer names containing regex metacharacters literal. Example:
            // printer "Office" and output "request id is Office-42 (1 file(s))" give jobId "42".
            var findJobIdPattern = new Regex(Regex.Escape(redirectPrinter) + "-([0-9]+)");
            var m = findJobIdPattern.Match(dataProcessCaller);
            if (!m.Success)
            {
                throw new JobProcessException("LP returned a invalid job id: " + dataProcessCaller);
            }

            jobId = m.Groups[1].ToString();

            return true;
        }
        catch (Exception e)
        {
            JobContext.Logger.Error(e, "Error while converting job");
        }

        return false;
    }

    private string NormalizeJobTitle(string jobTitle)
    {
        // Every character except ASCII letters, digits, space and '¬' becomes an underscore; for
        // example "Q3 report.pdf" becomes "Q3 report_pdf".
        return Regex.Replace(jobTitle, "[^0-9a-zA-Z ¬]", "_");
    }

    /// <summary>
    /// Wraps a value in double quotes, escaping embedded quotes and doubling backslashes that come
    /// before a quote or before the closing quote, while other backslashes pass through unchanged.
    /// Example: a\"b becomes "a\\\"b", and C:\dir\ becomes "C:\dir\\".
    /// </summary>
    private static string QuoteArgument(string value)
    {
        var sb = new StringBuilder("\"");
        var backslashes = 0;
        foreach (var c in value)
        {
            if (c == '\\')
            {
                backslashes++;
                // Backslashes are held back until the next character shows whether they precede a
                // quote.
                continue;
            }

            if (c == '"')
            {
                sb.Append('\\', backslashes * 2 + 1);
            }
            else
            {
                sb.Append('\\', backslashes);
            }

            sb.Append(c);
            backslashes = 0;
        }

        sb.Append('\\', backslashes * 2);
        sb.Append('"');
        return sb.ToString();
    }
}
