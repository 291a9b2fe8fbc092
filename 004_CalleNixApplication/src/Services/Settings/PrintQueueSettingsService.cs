/*
 * Turns accounting and secure printing on or off for a local print queue, keeping the printers
 * cache and the stored printer entity in step. Both methods follow one pattern: look the printer
 * up in the cache, parse its id as an int to load the entity, change the flag on both, save the
 * entity, and then write the cached item back.
 */
using FluentResults;
using CalleNix.Domain.Commons;
using CalleNix.Domain.Commons.Database;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Commons.Services;
using CalleNix.Domain.Features.PrinterMonitoring;

namespace CalleNix.Application.Services.Settings;

public class PrintQueueSettingsService : IPrintQueueSettingsService
{
    public PrintQueueSettingsService(IPrintersCache cache, ILocalSettingsUnitOfWork unitOfWork)
    {
        this.cache = cache;
        this.unitOfWork = unitOfWork;
    }

    public async Task<Result> EnableAccounting(string printerId, bool? enable, CancellationToken cToken)
    {
        // Fails with PrintQueueNotFound when the id is absent from the cache or is not an integer.
        // For example, "12" gives local id 12, while "abc" fails here.
        if (!cache.GetCacheByIdCopy(printerId, out var printerInfo) || !int.TryParse(printerId, out var localId))
            return Result.Fail(new Error("").WithMetadata("ErrorCode", ErrorCodes.PrintQueueNotFound));

        var entity = await unitOfWork.PrinterDeviceEntityRepository.GetById(localId, cToken);

        if (entity is null)
            return Result.Fail(new Error("").WithMetadata("ErrorCode", ErrorCodes.PrintQueueNotFound));

        // A null enable value is stored as null in both the cache item and the entity.
        printerInfo.EnableAccounting = enable;

        entity.EnableAccounting = enable;

        // The cache is written only after the database update returns. There is no catch here, so
        // an exception from Update reaches the caller and AddOrUpdate is skipped.
        await unitOfWork.PrinterDeviceEntityRepository.Update(entity, cToken);

        cache.AddOrUpdate(printerInfo);

        return Result.Ok();
    }

    public async Task<Result> EnableSecurePrint(string printerId, bool enable, CancellationToken cToken)
    {
        if (!cache.GetCacheByIdCopy(printerId, out var printerInfo) || !int.TryParse(printerId, out var localId))
            return Result.Fail(new Error("").WithMetadata("ErrorCode", ErrorCodes.PrintQueueNotFound));

        var entity = await unitOfWork.PrinterDeviceEntityRepository.GetById(localId, cToken);

        if (entity is null)
            return Result.Fail(new Error("").WithMetadata("ErrorCode", ErrorCodes.PrintQueueNotFound));

        printerInfo.EnableSecurePrint = enable;

        entity.EnableSecurePrint = enable;

        await unitOfWork.PrinterDeviceEntityRepository.Update(entity, cToken);

        cache.AddOrUpdate(printerInfo);

        return Result.Ok();
    }

    private readonly IPrintersCache cache;
    private readonly ILocalSettingsUnitOfWork unitOfWork;
}
