/*
 * Finds the printer driver a virtual queue expects, so that print requests can be checked against
 * it. The Guid overload loads the queue and passes it to the entity overload. On any platform
 * other than Windows, the entity overload answers Driverless without reading the cache. On Windows
 * it returns the driver of the real print queue from the printers cache. Only
 * DatabaseOperationException is turned into an error-coded Result; other exceptions reach the
 * caller.
 */
using FluentResults;
using CalleNix.Domain.Commons;
using CalleNix.Domain.Commons.Database;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Commons.Services;
using CalleNix.Domain.Defaults;
using CalleNix.Domain.Features.Loggers;
using CalleNix.Domain.Features.PrinterMonitoring;
using CalleNix.Domain.Models;
using CalleNix.Domain.Models.Entities.PublicServer;
using System.Runtime.InteropServices;

namespace CalleNix.Application.Services.ServerSide
{
    public class VirtualQueuesDriverService : IVirtualQueuesDriverService
    {
        private readonly IPublicServerUnitOfWork unitOfWork;
        private readonly IPrintersCache printersCache;
        private readonly IRuntimeHelper runtimeHelper;

        public VirtualQueuesDriverService(IPublicServerUnitOfWork unitOfWork, IPrintersCache printersCache, IRuntimeHelper runtimeHelper)
        {
            this.unitOfWork = unitOfWork;
            this.printersCache = printersCache;
            this.runtimeHelper = runtimeHelper;
        }

        /// <summary>
        /// A queue ID with no matching row gives VirtualQueueNotFound rather than an exception.
        /// </summary>
        public async Task<Result<string>> GetVirtualQueueDriver(Guid virtualQueueId, CancellationToken cToken)
        {
            try
            {
                var virtualQueue = await unitOfWork.VirtualQueueRepository.GetById(virtualQueueId, cToken);
                if (virtualQueue == null)
                {
                    return Result.Fail(new Error("").WithMetadata(Metadatas.ErrorCode, ErrorCodes.VirtualQueueNotFound));
                }

                return await GetVirtualQueueDriver(virtualQueue, cToken);
            }
            catch (DatabaseOperationException dbEx)
            {
                ServerLog.Error(dbEx, "Database error");
                return Result.Fail(new Error("").WithMetadata(Metadatas.ErrorCode, ErrorCodes.DatabaseError));
            }
        }

        public async Task<Result<string>> GetVirtualQueueDriver(VirtualQueueEntity virtualQueue, CancellationToken cToken)
        {
            try
            {
                // The platform test goes through the injected runtime helper, so its answer comes
                // from whichever IRuntimeHelper is supplied.
                if (!runtimeHelper.IsOSPlatform(OSPlatform.Windows))
                {
                    return Result.Ok(ServiceDefaults.Driverless);
                }

                // The cache is looked up by the queue's real queue name; with no entry, the result
                // is RealPrintQueueNotFound.
                if (!this.printersCache.GetCacheByName(virtualQueue.RealQueueName, out var p))
                {
                    return Result.Fail(new Error("").WithMetadata(Metadatas.ErrorCode, ErrorCodes.RealPrintQueueNotFound));
                }

                // The driver name converts implicitly to a successful Result;
                // VirtualQueuesJobService.Validate compares it with the driver name the client
                // sent.
                return p.Driver;
            }
            catch (DatabaseOperationException dbEx)
            {
                ServerLog.Error(dbEx, "Database error");
                return Result.Fail(new Error("").WithMetadata(Metadatas.ErrorCode, ErrorCodes.DatabaseError));
            }
        }
    }
}
