/*
 * Groups the printer device repository for the local settings store.
 */
namespace CalleNix.Domain.Commons.Database;

using CalleNix.Domain.Commons.Database.Repositories;

public interface ILocalSettingsUnitOfWork
{
    IPrinterDeviceEntityRepository PrinterDeviceEntityRepository { get; }
}
