using System.Text.RegularExpressions;
using FluentResults;
using CalleNix.Domain.Commons;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Commons.Validators;
using CalleNix.Domain.Defaults;
using Serilog;

namespace CalleNix.Infra.ExternalServices.CUPS;

/// <summary>
/// Checks print queues through lpstat; failures come back as results carrying an ErrorCode in
/// their metadata, as on Windows.
/// </summary>
public class CupsPrintQueueValidator : IPrintQueueValidator
{
    /// <summary>
    /// CUPS names hold at most 127 characters and no spaces, "/" or "#". Quotes and backslashes are
    /// refused as well, and so is a leading "-", since the name goes into the lpstat arguments.
    /// </summary>
    private static readonly Regex ValidQueueName = new(@"^[^\s/#'""\\-][^\s/#'""\\]{0,126}$", RegexOptions.Compiled);

    private readonly IUnixProcessCaller unixProcessCaller;

    public CupsPrintQueueValidator(IUnixProcessCaller unixProcessCaller)
    {
        this.unixProcessCaller = unixProcessCaller;
    }

    public Result ValidatePrintQueue(string printerName)
    {
        if (string.IsNullOrWhiteSpace(printerName) || !ValidQueueName.IsMatch(printerName))
        {
            return Fail(ErrorCodes.InvalidPrintQueueName);
        }

        if (!QueueExists(printerName))
        {
            return Fail(ErrorCodes.RealPrintQueueNotFound);
        }

        return Result.Ok();
    }

    /// <summary>
    /// Only the queue is checked: a CUPS queue takes any driver (see CupsDriverValidator), and
    /// virtual queues served from CUPS ask for the driverless one.
    /// </summary>
    public Result ValidatePrinterDriver(string printerName, string expectedPrinterDriver)
    {
        if (string.IsNullOrWhiteSpace(printerName) || !ValidQueueName.IsMatch(printerName) || !QueueExists(printerName))
        {
            return Fail(ErrorCodes.PrintQueueNotFound);
        }

        return Result.Ok();
    }

    private bool QueueExists(string printerName)
    {
        try
        {
            // lpstat exits non-zero for an unknown destination, which CallProcess throws on.
            unixProcessCaller.CallProcess(ServiceDefaults.LpStat, $"-p {printerName}");
            return true;
        }
        catch (Exception e)
        {
            Log.Error(e, "Could not find print queue {0}", printerName);
        }

        return false;
    }

    private static Result Fail(ErrorCodes errorCode)
    {
        return Result.Fail(new Error(string.Empty).WithMetadata("ErrorCode", errorCode));
    }
}
