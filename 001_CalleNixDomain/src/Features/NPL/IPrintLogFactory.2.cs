/*
 * Declares print log creation from billings, printers, metadata, agent version and a daily flag,
 * returning a boolean.
 */
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.NPL;

public interface IPrintLogFactory
{
    bool CreatePrintLog(
        List<PrintJob> billings,
        List<PrinterInfo> printers,
        ComputerMetaDataLog metadata,
        string agentVersion,
        bool dailyNpl);
}
