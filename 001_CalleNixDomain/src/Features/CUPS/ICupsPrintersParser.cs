/*
 * Produces the list of CUPS printers, taking no input.
 */
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.CUPS;

public interface ICupsPrintersParser
{
    List<CupsPrinterInfo> Parse();
}
