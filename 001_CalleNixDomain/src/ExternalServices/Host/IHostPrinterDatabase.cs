/*
 * Adds printers to the host database asynchronously, with cancellation.
 */
namespace CalleNix.Domain.ExternalServices.Host
{
    public interface IHostPrinterDatabase
    {
        Task AddPrintersToHostDatabase(CancellationToken cToken);
    }
}
