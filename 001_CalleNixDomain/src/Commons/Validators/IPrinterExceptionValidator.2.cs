/*
 * Declares a printer check that takes the same two allow flags as the port check.
 */
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Commons.Validators;

public interface IPrinterExceptionValidator
{
    bool ValidatePrinterException(PrinterInfo printerInfo, bool allowRemotePorts, bool allowLpdPorts);
}
