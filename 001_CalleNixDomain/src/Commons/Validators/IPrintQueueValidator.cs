/*
 * Declares queue and driver checks that return FluentResults Result values rather than booleans.
 */
using FluentResults;
namespace CalleNix.Domain.Commons.Validators;

public interface IPrintQueueValidator
{
    Result ValidatePrintQueue(string printerName);
    Result ValidatePrinterDriver(string printerName, string expectedPrinterDriver);
}
