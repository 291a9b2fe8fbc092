/*
 * Prepares a CUPS job before processing. It parses the job's additional options into the job's
 * CUPS info, fills in the size when it is missing and loads the CUPS PDF file as an Aspose
 * document. For jobs that are not virtual-queue jobs, it also attaches the popup user for the
 * job's user name and originating host. Every failure while loading the file is only logged, so
 * processing continues and PdfDocument may stay unset.
 */
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Commons.Licenses;
using CalleNix.Domain.Features.CUPS;
using CalleNix.Domain.Features.PopUps.Hubs;
using CalleNix.Domain.Features.Policies.Conversion;
using CalleNix.Domain.Models;
using CalleNix.Domain.ExternalServices.CUPS;

namespace CalleNix.Domain.Features.JobProcessing.Cups;

public class CupsJobPreProcess(
    ICupsJobOptionsParser cupsJobOptionsParser,
    ICupsJobParser cupsJobParser,
    IAsposeManager asposeManager,
    IConversionHelper conversionHelper,
    IPopUpClients popUpClients) : ICupsJobPreProcess
{
    public void PreProcess(PrintJob printJob)
    {
        var options = cupsJobOptionsParser.Parse(printJob.AdditionalOptions);
        printJob.LoadCupsJobInfo(options);
        LoadJobFile(printJob);
        if (!printJob.IsVirtualQueueJob)
        {
            printJob.PopupUser = popUpClients.GetUser(printJob.UserName, printJob.OriginatingHost);
        }
    }

    private void LoadJobFile(PrintJob printJob)
    {
        try
        {
            // A size of 0 or 1 is treated as unknown and read again through the job parser.
            if (printJob.Size <= 1)
            {
                printJob.Size = cupsJobParser.GetJobSize(printJob);
            }
            
            // The exception is thrown inside the try, so unavailable PDF support is logged rather
            // than propagated, and the job goes on without a PdfDocument.
            if (!asposeManager.IsLoaded) throw new JobProcessException("PDF manipulation is not available");
            printJob.PdfDocument = new Aspose.Pdf.Document(printJob.CupsPdfPath);
        }
        catch (Exception e)
        {
            JobContext.Logger.Error(e, "Error loading job file");
        }
    }
}
