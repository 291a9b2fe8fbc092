/*
 * Checks a printer's info against exception rules, given whether remote and LPD ports are allowed.
 */
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Commons.Validators
{
    public interface IPrinterExceptionValidator
    {
        bool ValidatePrinterException(PrinterInfo printerInfo, bool allowRemotePorts, bool allowLpdPorts);
    }
}
