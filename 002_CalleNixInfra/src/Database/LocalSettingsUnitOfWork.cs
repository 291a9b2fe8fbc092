/*
 * Gives access to the local settings printer device repository, which is built once over the
 * context passed in, so callers work through this object rather than through the context.
 */
using CalleNix.Domain.Commons.Database;
using CalleNix.Domain.Commons.Database.Repositories;
using CalleNix.Infra.Database.Repositories.LocalSettings;

namespace CalleNix.Infra.Database
{
    /// <summary>
    /// Unit of Work for Local Settings Database
    /// </summary>
    public class LocalSettingsUnitOfWork : ILocalSettingsUnitOfWork
    {
        public IPrinterDeviceEntityRepository PrinterDeviceEntityRepository { get; }

        public LocalSettingsUnitOfWork(LocalSettingsDbContext context)
        {
            PrinterDeviceEntityRepository = new PrinterDeviceEntityRepository(context);
        }
    }
}
