/*
 * Serializes a print job's secure print input as indented JSON and writes it as an .nci file in
 * the secure print input folder, encoded as ISO-8859-1.
 */
using System.Globalization;
using System.Text;
using System.Text.Json;
using CalleNix.Domain.Commons;
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Defaults;
using CalleNix.Domain.Models;
using CalleNix.Domain.Models.ReleaserModels;

namespace CalleNix.Domain.Features.SecurePrint;

public class NciWriter(IFile file) : INciWriter
{
    private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };

    public void WriteNci(PrintJob job, CancellationToken cToken)
    {
        var nci = SecurePrintInput.CreateFromJob(job);
        var json = JsonSerializer.Serialize(nci, JsonOptions);
        var nciFileName = GetNciFileName(job.JobId);
        JobContext.Logger.Debug("Writing NCI to: {0}\n{1}", nciFileName, json);
        file.WriteAllText(nciFileName, json, Encoding.GetEncoding("ISO-8859-1"));
    }

    private string GetNciFileName(string jobId)
    {
        // The job id must parse as an int and is zero-padded to five digits, so job "42" is
        // written as "00042.nci"; a non-numeric id throws FormatException. The path is joined with
        // a backslash.
        return string.Format(CultureInfo.InvariantCulture,
            "{0}\\{1:D5}.{2}", ServiceDefaults.SecurePrintInputFolder, int.Parse(jobId), "nci");
    }
}
