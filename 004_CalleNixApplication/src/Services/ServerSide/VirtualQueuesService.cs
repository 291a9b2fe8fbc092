/*
 * Keeps virtual print queue records on the public server: create, relink to a real queue, delete,
 * and read. Create and update check that the real print queue can be reached before touching
 * storage, and create also rejects a virtual name that is already taken. These failures come back
 * as FluentResults errors rather than exceptions. The create, update and delete methods catch
 * DatabaseOperationException, log it, and map it to a DatabaseError code with an empty message.
 * The read and orphan-status methods let exceptions propagate. Deletion removes the token rows
 * tied to a queue before the queue itself, then notifies every connected SignalR client.
 */
using Microsoft.AspNetCore.SignalR;
using CalleNix.Domain.Commons.Database;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Commons.Services;
using CalleNix.Domain.Commons.Validators;
using CalleNix.Domain.Features.Loggers;
using CalleNix.Domain.Features.PopUps.Hubs;
using CalleNix.Domain.Models.Entities.PublicServer;
using CalleNix.Domain.Models.VirtualQueues;

namespace CalleNix.Application.Services.ServerSide;

public class VirtualQueuesService : IVirtualQueuesService
{
    private readonly IVirtualQueuesValidator virtualQueuesValidator;
    private readonly IPrintQueueValidator printQueueValidator;
    private readonly IPublicServerUnitOfWork unitOfWork;
    private readonly IHubContext<PublicPopUpsHub> hubContext;

    public VirtualQueuesService(
        IVirtualQueuesValidator virtualQueuesValidator,
        IPrintQueueValidator printQueueValidator,
        IPublicServerUnitOfWork unitOfWork,
        IHubContext<PublicPopUpsHub> hubContext)
    {
        this.virtualQueuesValidator = virtualQueuesValidator;
        this.printQueueValidator = printQueueValidator;
        this.unitOfWork = unitOfWork;
        this.hubContext = hubContext;
    }

    public async Task<FluentResults.Result<string>> CreateVirtualQueue(VirtualQueuesCreateInput input, CancellationToken cToken)
    {
        try
        {
            ServerLog.Debug("Creating a new virtual queue with name \"{0}\" linked to the real print queue \"{1}\"", input.VirtualQueueName, input.RealQueueName);

            // The real queue is checked first. An unreachable queue is therefore reported even
            // when the virtual name is also taken.
            var res = printQueueValidator.ValidatePrintQueue(input.RealQueueName);
            if (res.IsFailed)
            {
                ServerLog.Debug("Unable to access the real print queue: {0}", res.GetError().ToString());
                return FluentResults.Result.Fail(res.Errors);
            }

            // A failed result means a virtual queue with this name already exists, so nothing is
            // written.
            var nameResult = await virtualQueuesValidator.ValidateVirtualQueueExistence(input.VirtualQueueName, cToken);

            if (nameResult.IsFailed)
            {
                ServerLog.Debug("There is already a virtual queue with this name: {0}", nameResult.GetError().ToString());
                return FluentResults.Result.Fail(nameResult.Errors);
            }

            // The id is generated here, not by storage, so it can be returned straight away.
            VirtualQueueEntity virtualQueueEntity = new()
            {
                Id = Guid.NewGuid(),
                RealQueueName = input.RealQueueName,
                VirtualQueueName = input.VirtualQueueName,
            };

            await unitOfWork.VirtualQueueRepository.Add(virtualQueueEntity, cToken);

            // The id string converts implicitly into a successful Result<string>.
            return virtualQueueEntity.Id.ToString();
        }
        catch (DatabaseOperationException e)
        {
            ServerLog.Error(e, "Database error");
            // The empty message carries no text. Callers must read the ErrorCode metadata.
            return FluentResults.Result.Fail(new FluentResults.Error("").WithMetadata("ErrorCode", ErrorCodes.DatabaseError));
        }
    }

    public async Task<FluentResults.Result> DeleteVirtualQueue(Guid virtualQueueId, CancellationToken cToken)
    {
        try
        {
            // Both token tables are cleared for this queue before the queue row itself is removed.
            await unitOfWork.VirtualQueueTokenEntityRepository.DeleteByVirtualQueueId(virtualQueueId, cToken);
            await unitOfWork.UserStationTokenEntityRepository.DeleteByVirtualQueueId(virtualQueueId, cToken);
            await unitOfWork.VirtualQueueRepository.Delete(virtualQueueId, cToken);

            // The broadcast is not awaited, so Ok is returned whether or not any client receives
            // the message.
            _ = hubContext.Clients.All.SendAsync("DeleteVirtualQueue", virtualQueueId.ToString()).ContinueWith(static _ => { /*does nothing*/ });
            return FluentResults.Result.Ok();
        }
        catch (DatabaseOperationException e)
        {
            ServerLog.Error(e, "Database error");
            return FluentResults.Result.Fail(new FluentResults.Error("").WithMetadata("ErrorCode", ErrorCodes.DatabaseError));
        }
    }

    public async Task<FluentResults.Result> UpdateVirtualQueue(VirtualQueuesUpdateInput input, CancellationToken cToken)
    {
        try
        {
            // A non-empty real queue name must be reachable; an empty name is allowed and orphans
            // the virtual queue.
            if (!string.IsNullOrWhiteSpace(input.RealQueueName))
            {
                // Only a non-blank name is checked, so relinking to an unreachable queue fails
                // before anything is read or written.
                var res = printQueueValidator.ValidatePrintQueue(input.RealQueueName);
                if (res.IsFailed)
                {
                    ServerLog.Debug("Unable to access the real print queue: {0}", res.GetError().ToString());
                    return FluentResults.Result.Fail(res.Errors);
                }
            }
            // An unknown id throws VirtualQueueNotFoundException here rather than returning a
            // failed result.
            var virtualQueue = await GetById(input.VirtualQueueId, cToken);
            virtualQueue.RealQueueName = input.RealQueueName;
            // A blank name marks the queue as orphaned, while a real name clears the flag. For
            // example, "" or "  " gives true and "Q1" gives false. A whitespace name is stored as
            // given.
            virtualQueue.Orphaned = string.IsNullOrWhiteSpace(input.RealQueueName);
            await unitOfWork.VirtualQueueRepository.Update(virtualQueue, cToken);
            return FluentResults.Result.Ok();
        }
        catch (DatabaseOperationException e)
        {
            ServerLog.Error(e, "Database error");
            return FluentResults.Result.Fail(new FluentResults.Error("").WithMetadata("ErrorCode", ErrorCodes.DatabaseError));
        }
    }

    public async Task<VirtualQueueEntity> GetById(Guid id, CancellationToken cToken)
    {
        var virtualQueue = await unitOfWork.VirtualQueueRepository.GetById(id, cToken);
        // A missing row becomes an exception, never a null return.
        return virtualQueue ?? throw new VirtualQueueNotFoundException($"Could not find virtual queue with id: '{id}'");
    }

    public async Task<List<VirtualQueueEntity>> GetAll(CancellationToken cToken)
    {
        return await unitOfWork.VirtualQueueRepository.GetAll(cToken);
    }

    public async Task SetOrphanedStatus(Guid id, CancellationToken cToken)
    {
        // Sets the flag without checking first that the queue exists.
        await unitOfWork.VirtualQueueRepository.UpdateOrphanedStatus(id, true, cToken);
    }

    public async Task RemoveOrphanedStatus(Guid id, CancellationToken cToken)
    {
        await unitOfWork.VirtualQueueRepository.UpdateOrphanedStatus(id, false, cToken);
    }
}
