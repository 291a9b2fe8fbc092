/*
 * Contract turning a CupsPrinterInfo into a CupsPpdParseResult.
 */
using CalleNix.Domain.Models;

namespace CalleNix.Infra.ExternalServices.CUPS;

public interface IPpdParser
{
    public CupsPpdParseResult Parse(CupsPrinterInfo printerInfo);
}
