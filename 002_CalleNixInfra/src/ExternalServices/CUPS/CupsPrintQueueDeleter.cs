/*
 * Removes a CUPS queue with lpadmin -x, returning a failed Result tagged DeleteLocalQueueFail when
 * the call throws.
 */
using System.Text.RegularExpressions;
using FluentResults;
using CalleNix.Domain.Commons;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Commons.Extensions;
using CalleNix.Domain.Defaults;
using CalleNix.Domain.Features.Loggers;
using CalleNix.Infra.Commons;

namespace CalleNix.Infra.ExternalServices.CUPS;
public class CupsPrintQueueDeleter : IPrintQueueDeleter
{
    private readonly IUnixProcessCaller unixProcessCaller;

    public CupsPrintQueueDeleter(IUnixProcessCaller unixProcessCaller)
    {
        this.unixProcessCaller = unixProcessCaller;
    }

    public Result DeletePrinter(string printerName)
    {
        try
        {
            ServerLog.Debug("Deleting printer {0}", printerName);
            // The name is normalised by the same rule as in CupsPrintQueueCreator, so the name
            // given at creation resolves to the same queue here, e.g. "Sales Floor-2" to
            // "Sales_Floor_2".
            printerName = NormalizePrintQueueName(printerName);

            unixProcessCaller.CallProcess(ServiceDefaults.LpAdmin, $"-x {printerName}");

            ServerLog.Debug("Printer {0} has been deleted", printerName);

            return Result.Ok();
        }
        catch (Exception e)
        {
            ServerLog.Error(e, "Failed to delete printer");
        }

        return Result.Fail(new Error("").WithMetadata(
                        "ErrorCode", ErrorCodes.DeleteLocalQueueFail));
    }
    
    /// <summary>
    /// Repeats the creator's rule; both must change together or deletions will target names that
    /// were never created.
    /// </summary>
    internal string NormalizePrintQueueName(string queueName)
     {
         return Regex.Replace(queueName, "[^0-9a-zA-Z_]", "_");
     }
}
