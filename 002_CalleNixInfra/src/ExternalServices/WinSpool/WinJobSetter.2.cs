/*
 * Applies a job control command to a spooler job. The command goes either through a print server
 * handle that this class opens and closes itself, or through a handle the caller supplies. Errors
 * are logged, and exceptions are caught and logged rather than passed on.
 */
using CalleNix.Domain.ExternalServices.WinSpool;
using Serilog;
using Vanara.PInvoke;
using static Vanara.PInvoke.WinSpool;

namespace CalleNix.Infra.ExternalServices.WinSpool;
public class WinJobSetter : IWinJobSetter
{
    public void SetStatus(uint jobId, JOB_CONTROL status)
    {
        SafeHPRINTER? hPrinter = null;
        try
        {
            var pDefault = new PRINTER_DEFAULTS
            {
                DesiredAccess = ACCESS_MASK.SERVER_ACCESS_ADMINISTER | ACCESS_MASK.SERVER_ACCESS_ENUMERATE,
                pDatatype = null,
                pDevMode = null
            };

            // A null name opens the local print server, so the job is addressed by its id alone.
            var result = OpenPrinter((string?)null, out hPrinter, pDefault);

            if (!result || hPrinter == null || hPrinter.IsInvalid)
            {
                Log.Error("Failed to open printer for job id: {0}. Error: {1}", jobId, Kernel32.GetLastError());
                return;
            }

            // This delegates to the overload below, which adds its own exception logging.
            SetStatus(hPrinter, jobId, status);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed to set status {0} for job: {1}", status, jobId);
        }
        finally
        {
            // This handle was opened here, so it is closed here.
            hPrinter?.Close();
        }
    }

    /// <summary>
    /// The caller owns this handle, so it is neither checked nor closed here.
    /// </summary>
    public void SetStatus(SafeHPRINTER hPrinter, uint jobId, JOB_CONTROL status)
    {
        try
        {
            if (!SetJob(hPrinter, jobId, status))
            {
                Log.Error("Failed to set status {0} for job id: {1}. Error: {2}", status, jobId, Kernel32.GetLastError());
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed to set status {0} for job: {1}", status, jobId);
        }
    }
}
