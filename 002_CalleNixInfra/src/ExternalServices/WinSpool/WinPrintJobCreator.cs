/*
 * Prints a file by handing it to the Windows print spooler under a composed job name, and returns
 * a short tag as the job id. PDF files go to CreateNewPdfJob, which renders them through Aspose's
 * PdfViewer when the Aspose manager reports it is loaded. Any other file is sent as RAW bytes
 * through the spooler sequence: OpenPrinter, StartDocPrinter, SetJob, StartPagePrinter,
 * WritePrinter, EndPagePrinter, EndDocPrinter. Both paths name the job "idTag¬jobTag¬title" and
 * give back the idTag rather than the spooler's numeric job id.
 */
using Aspose.Pdf.Facades;
using Aspose.Pdf.Printing;
using CalleNix.Domain.Commons;
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Commons.Licenses;
using CalleNix.Domain.Defaults;
using CalleNix.Domain.Features.Loggers;
using System.Security.Cryptography;
using Vanara.Extensions;
using Vanara.PInvoke;
using static Vanara.PInvoke.WinSpool;
using PrinterSettings = Aspose.Pdf.Printing.PrinterSettings;

namespace CalleNix.Infra.ExternalServices.WinSpool
{
    public class WinPrintJobCreator : IPrintJobCreator
    {
        private readonly IAsposeManager asposeManager = null;

        public WinPrintJobCreator(IAsposeManager asposeManager)
        {
            this.asposeManager = asposeManager;
        }

        /// <summary>
        /// Returns false when a spooler step fails and true once the document has been ended;
        /// exceptions thrown on the RAW path are not caught here, and only the printer handle is
        /// released in finally.
        /// </summary>
        public bool CreateNewJob(string printFilePath, string jobTitle, string originatingHost, string userName, string redirectPrinter, int copies, bool duplex, out string jobId, string overrideJobTag = "", string overrideJobIdTag = "")
        {
            // The extension check ignores case, so "REPORT.PDF" also takes the Aspose path.
            if (Path.GetExtension(printFilePath).Equals(".pdf", StringComparison.InvariantCultureIgnoreCase))
                return CreateNewPdfJob(printFilePath, jobTitle, redirectPrinter, copies, duplex, out jobId, overrideJobTag, overrideJobIdTag);

            SafeHPRINTER? hPrinter = null;
            jobId = string.Empty;
            try
            {
                // Both administer and use rights are requested, because the job is later edited
                // through SetJob as well as written to.
                var defaults = new PRINTER_DEFAULTS { DesiredAccess = (ACCESS_MASK)(uint)(AccessRights.PRINTER_ACCESS_ADMINISTER | AccessRights.PRINTER_ACCESS_USE), pDevMode = null, pDatatype = null };
                if (!OpenPrinter(redirectPrinter, out hPrinter, defaults))
                {
                    JobContext.Logger.Error("Failed to open printer {0}: {1}", redirectPrinter, Vanara.PInvoke.Kernel32.GetLastError().FormatMessage());
                    return false;
                }

                // A blank or whitespace override falls back to the default WinPrint tag.
                var jobTag = string.IsNullOrWhiteSpace(overrideJobTag) ? ServiceDefaults.TORRELIOWinPrintJob : overrideJobTag;
                // GetInt32 excludes its upper bound, so a random tag is 0 to 99998 padded to five
                // digits; for example 42 becomes "00042".
                var jobIdTag = !string.IsNullOrWhiteSpace(overrideJobIdTag)
                    ? overrideJobIdTag
                    : RandomNumberGenerator.GetInt32(0, 99999).ToString().PadLeft(5, '0');
                // With tag "00042", job tag "X" and title "Report", the spooler job name is
                // "00042¬X¬Report".
                var newJobIJobName = $"{jobIdTag}¬{jobTag}¬{jobTitle}";

                var docInfo = new DOC_INFO_1 { pDatatype = "RAW", pDocName = newJobIJobName, pOutputFile = null };
                // StartDocPrinter returns the spooler's numeric job id, and 0 means failure.
                var newJobId = StartDocPrinter(hPrinter, 1, ref docInfo);
                if (newJobId == 0)
                {
                    JobContext.Logger.Error("Error on StartDocPrinter: {0}", Vanara.PInvoke.Kernel32.GetLastError().FormatMessage());
                    return false;
                }

                // The job is read back so that its other JOB_INFO_1 fields are kept when SetJob
                // writes the structure back with only the machine and user names changed.
                var jobInfo = GetJob<JOB_INFO_1>(hPrinter, newJobId);

                ServerLog.Debug("A job with title \"{0}\" has been created with id: {1}", newJobIJobName, newJobId);

                jobInfo.pMachineName = originatingHost;
                jobInfo.pUserName = userName;
                if (!SetJob(hPrinter, newJobId, ref jobInfo, 0))
                {
                    JobContext.Logger.Error("Error on SetJob: {0}", Vanara.PInvoke.Kernel32.GetLastError().FormatMessage());
                    return false;
                }

                // The whole file is loaded into memory and written to the printer in a single
                // WritePrinter call.
                var bytes = File.ReadAllBytes(printFilePath);

                if (!StartPagePrinter(hPrinter))
                {
                    JobContext.Logger.Error("Error on StartPagePrinter: {0}", Vanara.PInvoke.Kernel32.GetLastError().FormatMessage());
                    return false;
                }

                if (!WritePrinter(hPrinter, bytes, bytes.Length, out uint _))
                {
                    JobContext.Logger.Error("Error on WritePrinter: {0}", Vanara.PInvoke.Kernel32.GetLastError().FormatMessage());
                    return false;
                }

                if (!EndPagePrinter(hPrinter))
                {
                    JobContext.Logger.Error("Error on EndPagePrinter: {0}", Vanara.PInvoke.Kernel32.GetLastError().FormatMessage());
                    return false;
                }

                if (!EndDocPrinter(hPrinter))
                {
                    JobContext.Logger.Error("Error on EndDocPrinter: {0}", Vanara.PInvoke.Kernel32.GetLastError().FormatMessage());
                    return false;
                }

                // Callers receive the idTag embedded in the job name, not newJobId.
                jobId = jobIdTag;
                return true;
            }
            finally
            {
                hPrinter?.Dispose();
            }
        }

        /// <summary>
        /// Prints a PDF through Aspose at 600 dpi on the named printer, and reports failure instead
        /// of throwing.
        /// </summary>
        private bool CreateNewPdfJob(string printFilePath, string jobTitle, string redirectPrinter, int copies, bool duplex, out string jobId, string overrideJobTag, string overrideJobIdTag)
        {
            // Without a loaded Aspose manager no PDF can be rendered, so the method fails at once
            // with an empty job id.
            if (!asposeManager.IsLoaded)
            {
                Serilog.Log.Error("PDF manipulation is not available");

                jobId = string.Empty;
                return false;
            }

            try
            {
                var jobIdTag = string.IsNullOrWhiteSpace(overrideJobIdTag)
                    ? RandomNumberGenerator.GetInt32(0, 99999).ToString().PadLeft(5, '0') 
                    : overrideJobIdTag;
                // The default tag here is the IPP job tag, not the WinPrint tag used for RAW jobs.
                var jobTag = string.IsNullOrWhiteSpace(overrideJobTag) ? ServiceDefaults.TORRELIOIppJob : overrideJobTag;

                using var printer = new PdfViewer
                {
                    PrinterJobName = $"{jobIdTag}¬{jobTag}¬{jobTitle}",
                    Resolution = 600
                };

                var printerSettings = new PrinterSettings
                {
                    PrinterName = redirectPrinter,
                    Duplex = duplex ? Duplex.Vertical : Duplex.Simplex,
                    Copies = (short)copies
                };
                // BindPdf loads the document, and it must run before PrintDocumentWithSettings.
                printer.BindPdf(printFilePath);

                printer.PrintDocumentWithSettings(printerSettings);
                printer.Close();

                jobId = jobIdTag;
                return true;
            }
            catch (Exception e)
            {
                // Any exception from binding or printing is logged and ends in the shared failure
                // return below.
                Serilog.Log.Error(e, "Failed to print PDF file");
            }

            jobId = string.Empty;
            return false;
        }
    }
}
