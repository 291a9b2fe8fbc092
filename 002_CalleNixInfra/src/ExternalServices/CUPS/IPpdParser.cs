/*
 * Declares parsing that takes a PrinterInfo and returns a PrinterInfo.
 */
using CalleNix.Domain.Models;

namespace CalleNix.Infra.ExternalServices.CUPS;

public interface IPpdParser
{
    PrinterInfo Parse(PrinterInfo printerInfo);
}
