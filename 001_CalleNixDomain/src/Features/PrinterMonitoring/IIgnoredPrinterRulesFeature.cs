/*
 * Declares an async run over a list of printer device entities.
 */
using CalleNix.Domain.Models.Entities.LocalSettings;

namespace CalleNix.Domain.Features.PrinterMonitoring;

public interface IIgnoredPrinterRulesFeature
{
    Task ExecuteFeature(List<PrinterDeviceEntity> entities, CancellationToken cToken);
}
