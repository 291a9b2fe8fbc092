/*
 * Prepares a CUPS job for processing. It parses the job's CUPS options onto the job, loads its
 * file into a PDF Document in memory, and looks up the popup user for the job's user name and
 * originating host. A job released by the releaser loads the temporary conversion PDF instead of
 * the CUPS PDF path. Any failure while loading is logged, and the job continues without a new
 * document from this step.
 */
using Aspose.Pdf;
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Commons.Licenses;
using CalleNix.Domain.ExternalServices.CUPS;
using CalleNix.Domain.Features.CUPS;
using CalleNix.Domain.Features.PopUps;
using CalleNix.Domain.Features.Policies.Conversion;
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.JobProcessing.Cups;

public class CupsJobPreProcess : ICupsJobPreProcess
{    
    private readonly ICupsJobOptionsParser cupsJobOptionsParser;
    private readonly ICupsJobParser cupsJobParser;
    private readonly IAsposeManager asposeManager;    
    private readonly IConversionHelper conversionHelper;    
    private readonly IPopUpClients popUpClients;
   

    public CupsJobPreProcess(ICupsJobOptionsParser cupsJobOptionsParser,            
        ICupsJobParser cupsJobParser,        
        IAsposeManager asposeManager,        
        IConversionHelper conversionHelper,        
        IPopUpClients popUpClients)
    {        
        this.cupsJobParser = cupsJobParser;
        this.asposeManager = asposeManager;        
        this.conversionHelper = conversionHelper;        
        this.popUpClients = popUpClients;        
        this.cupsJobOptionsParser = cupsJobOptionsParser;
    }

    public void PreProcess(PrintJob printJob)
    {
        CupsJobOptions cupsOptions = cupsJobOptionsParser.Parse(printJob.AdditionalOptions);

        // Load print options and configurations already set on the print job
        printJob.LoadCupsJobInfo(cupsOptions);
        
        // Load the job file information
        LoadJobFile(printJob);            
        printJob.PopupUser = popUpClients.GetUser(printJob.UserName, printJob.OriginatingHost);
    }

    // Load the job file to memory
    private void LoadJobFile(PrintJob printJob)
    {
        try
        {
            // A size of 0 or 1 counts as unknown and is replaced by the parser's value; this
            // happens before the load, so it stands even when the load fails.
            if (printJob.Size <= 1)
            {
                printJob.Size = cupsJobParser.GetJobSize(printJob);
            }

            // The exception is caught below, so when the PDF library is not loaded only an error
            // is logged and PdfDocument is left unchanged.
            if (!asposeManager.IsLoaded)
            {
                throw new JobProcessException("PDF manipulation is not available");
            }
            
            // Released job already converted, load the temp file instead            
            if (printJob.SecurePrint.IsReleasedByReleaser)
            {
                // The file name comes from GetTempPdfFileName. CupsJobPostProcess writes a
                // temporary conversion file through the same helper when it holds a locally
                // retained job.
                var file = conversionHelper.GetTempPdfFileName(printJob);
                printJob.PdfDocument = new Document(file);
            }
            else
            {
                printJob.PdfDocument = new Document(printJob.CupsPdfPath);
            }
        }
        catch (Exception ex)
        {
            JobContext.Logger.Error("Error loading job file: {0}", ex.Message);
        }
    }
}
