/*
 * Creates or updates a CUPS queue that points at a placeholder backend, using lpadmin with a fixed
 * generic PDF PPD. CreateOrUpdateMappedQueue first makes sure the backend file exists through
 * CreateVirtualQueuesBackend, then normalises the queue name and runs lpadmin. A backend failure
 * and an lpadmin exception both produce a failed Result carrying UnableToCreatePrintQueue in its
 * ErrorCode metadata.
 */
using System.Text.RegularExpressions;
using FluentResults;
using CalleNix.Domain.Commons;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Commons.Extensions;
using CalleNix.Domain.Defaults;
using CalleNix.Domain.Features.Loggers;

namespace CalleNix.Infra.ExternalServices.CUPS;

public class CupsPrintQueueCreator : IPrintQueueCreator
{
    private readonly IUnixProcessCaller processCaller;
    private readonly IFile file;
    private readonly IFileSystem fs;
    private readonly IChmod chmod;

    public CupsPrintQueueCreator(
        IUnixProcessCaller processCaller, IFile file,
        IFileSystem fs, IChmod chmod)
    {
        this.processCaller = processCaller;
        this.file = file;
        this.fs = fs;
        this.chmod = chmod;
    }

    public Result CreateOrUpdateMappedQueue(string printerName, string driverName, CancellationToken cToken)
    {
        ServerLog.Debug("Creating a new printer with Name: \"{0}\" | DriverName: \"Generic-PDF_Printer-PDF.ppd\"", printerName);
        
        // The backend must exist before lpadmin refers to it with -v, so queue creation stops here
        // if it cannot be written.
        if (!CreateVirtualQueuesBackend())
        {
            return Result.Fail(new Error("").WithMetadata(
                        "ErrorCode", ErrorCodes.UnableToCreatePrintQueue));
        }

        try
        {
            printerName = NormalizePrintQueueName(printerName);
            // -p on an existing name modifies that queue, which makes this create-or-update; -E
            // enables it.
            processCaller.CallProcess(ServiceDefaults.LpAdmin, $"-p {printerName} -E -v {ServiceDefaults.VirtualQueuesBackend}://virtual-queue -m lsb/usr/cupsfilters/Generic-PDF_Printer-PDF.ppd");

            return Result.Ok();
        }
        catch (Exception e)
        {
            ServerLog.Error(e, "Error creating local queue with LPAdmin");
        }

        return Result.Fail(new Error("").WithMetadata(
                        "ErrorCode", ErrorCodes.UnableToCreatePrintQueue));
    }

    private bool CreateVirtualQueuesBackend()
    {
        try
        {
            // An existing file is left as is, so its contents and permissions are not reset.
            if (fs.FileExists(ServiceDefaults.VirtualQueuesBackendPath))
            {
                return true;
            }
            
            // The backend is a script holding only a shebang line; mode 0755 makes it executable
            // so CUPS can run it.
            file.WriteAllText(ServiceDefaults.VirtualQueuesBackendPath, "#!/bin/bash");

            chmod.Set(ServiceDefaults.VirtualQueuesBackendPath, IChmod.ChmodPermissions._0755);
            
            return true;
        }
        catch(Exception e)
        {
            ServerLog.Error(e, "Error creating virtual queues backend");
        }

        return false;
    }

    internal string NormalizePrintQueueName(string queueName)
    {
        // Each character other than ASCII letters, digits and underscore becomes an underscore,
        // e.g. "Sales Floor-2" becomes "Sales_Floor_2", so the name contains no spaces or quotes
        // that would split the lpadmin argument.
        return Regex.Replace(queueName, "[^0-9a-zA-Z_]", "_");
    }
}
