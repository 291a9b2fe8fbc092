/*
 * Writes a job's secure-print metadata as indented JSON to an .nci file in the secure-print input
 * folder, encoded as ISO-8859-1.
 */
using System.Text;
using System.Text.Json;
using System.Globalization;
using CalleNix.Domain.Commons;
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Defaults;
using CalleNix.Domain.Models;
using CalleNix.Domain.Models.ReleaserModels;

namespace CalleNix.Domain.Features.SecurePrint
{
    public class NciWriter : INciWriter
    {
        private static readonly JsonSerializerOptions JsonOptions = new()
        {
            WriteIndented = true
        };

        private readonly IFile file;

        public NciWriter(IFile file)
        {
            this.file = file;
        }

        public void WriteNci(PrintJob job, CancellationToken cToken)
        {
            string nciMetadata = JsonSerializer.Serialize(SecurePrintInput.CreateFromJob(job), JsonOptions);

            string nciFileName = GetNciFileName(job.JobId);
            JobContext.Logger.Debug("Writing NCI to: {0}\n{1}", nciFileName, nciMetadata);
            file.WriteAllText(nciFileName, nciMetadata, Encoding.GetEncoding("ISO-8859-1"));
        }

        private string GetNciFileName(string jobId)
        {
            // The job ID must parse as an int, or int.Parse throws. It is zero-padded to at least
            // five digits, so job 42 gives 00042.nci and 123456 stays 123456.nci. The folder and
            // file name are joined with a backslash.
            return string.Format(CultureInfo.InvariantCulture, "{0}\\{1:D5}.{2}", ServiceDefaults.SecurePrintInputFolder, int.Parse(jobId), "nci");
        }
    }
}
