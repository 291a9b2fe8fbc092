/*
 * Declares a parse with no parameters that returns a list of CupsPrinterInfo.
 */
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.CUPS;

public interface ICupsPrintersParser
{
    List<CupsPrinterInfo> Parse();
}
