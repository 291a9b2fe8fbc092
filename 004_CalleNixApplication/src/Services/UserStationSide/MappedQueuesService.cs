/*
 * Maps a virtual queue hosted on a remote server to a local print queue on this station, and
 * undoes that mapping. Mapping runs in order: local checks that neither the virtual queue nor a
 * chosen existing print queue is already mapped, a server query for the required driver, station
 * registration returning a token, and preparation of the local queue. Only after all of these
 * succeed is the entity stored and the popup connected to the server. If local preparation fails,
 * the station is unregistered on the server again. Unmapping removes the stored entry, deletes the
 * print queue only if this service created it, then unregisters on the server.
 */
using FluentResults;
using CalleNix.Domain.Commons;
using CalleNix.Domain.Commons.Computer;
using CalleNix.Domain.Commons.Database.Repositories;
using CalleNix.Domain.Commons.Services;
using CalleNix.Domain.Commons.Validators;
using CalleNix.Domain.Defaults;
using CalleNix.Domain.Features.Loggers;
using CalleNix.Domain.Models.Entities.PublicServer;
using CalleNix.Domain.Models.VirtualQueues;
using CalleNix.Domain.ExternalServices.Agent;
using CalleNix.Infra.Commons;
using System.IdentityModel.Tokens.Jwt;
using System.Runtime.InteropServices;
using System.Security.Claims;
using System.Text.RegularExpressions;
using CalleNix.Domain.Commons.Exceptions;

namespace CalleNix.Application.Services.UserStationSide;

public class MappedQueuesService : IMappedQueuesService
{
    /// <summary>
    /// Computed once in the constructor and sent with every registration. It must be a GUID string,
    /// because Guid.Parse is applied to it.
    /// </summary>
    private readonly string strongName;
    private readonly IAgentHttpClient agentHttpClient;
    private readonly IPrintQueueValidator printQueueValidator;
    private readonly IMappedQueuesRepository mappedQueuesRepository;
    private readonly IPrintQueueCreator printQueueCreator;
    private readonly IDriverValidator driverValidator;
    private readonly IRuntimeHelper runtimeHelper;
    private readonly IRemoteServerManager remoteServerManager;
    private readonly IPrintQueueDeleter printQueueDeleter;

    public MappedQueuesService(IStrongNameCreator strongNameCreator, IAgentHttpClient agentHttpClient, IPrintQueueValidator printQueueValidator, IMappedQueuesRepository mappedQueuesRepository, IPrintQueueCreator printQueueCreator, IDriverValidator driverValidator, IRuntimeHelper runtimeHelper, IRemoteServerManager remoteServerManager, IPrintQueueDeleter printQueueDeleter)
    {
        strongName = strongNameCreator.Create();
        this.agentHttpClient = agentHttpClient;
        this.printQueueValidator = printQueueValidator;
        this.mappedQueuesRepository = mappedQueuesRepository;
        this.printQueueCreator = printQueueCreator;
        this.driverValidator = driverValidator;
        this.runtimeHelper = runtimeHelper;
        this.remoteServerManager = remoteServerManager;
        this.printQueueDeleter = printQueueDeleter;
    }

    public async Task<List<MappedQueueEntity>> GetAll(CancellationToken cToken)
    {
        return await mappedQueuesRepository.GetAll(cToken);
    }

    /// <summary>
	/// 1. Consume the endpoint from the server
	/// 2. Generate a strong-name for this station
	/// 3. Generate a JWT Station token for this VQueue
	/// 4. Create a new print queue using this new strongname as queue name
	/// </summary>
	public async Task<Result> MapVirtualQueue(AddMappedQueueInput input, string serverAddress, Guid virtualQueueId, CancellationToken cToken)
    {
        ServerLog.Debug("Mapping the virtual queue with ID {0} located in the server {1}", virtualQueueId, serverAddress);

        // Fast-fail checks before performing any server contact
        var queueUsageResult = await ValidateQueueUsage(input, virtualQueueId, cToken);
        if (!queueUsageResult.IsSuccess)
        {
            return Result.Fail(queueUsageResult.Errors);
        }

        // On success the value is the driver name actually used, which may be substituted on
        // Windows, and it is passed on to PrepareLocalPrintQueue.
        var driverResult = await ValidatePrintQueueDriver(input, serverAddress,  virtualQueueId,  cToken);
        if (!driverResult.IsSuccess)
        {
            return Result.Fail(driverResult.Errors);
        }

        // The station is registered on the server here, so any failure after this point must undo
        // that registration.
        var mappedQueueResult = await GetMappedQueueAndToken( input,  serverAddress,  virtualQueueId,  cToken);
        if (!mappedQueueResult.IsSuccess)
        {
            return Result.Fail(mappedQueueResult.Errors);
        }
            

        var prepareQueueResult = PrepareLocalPrintQueue(input,  mappedQueueResult.Value, driverResult.Value, cToken);
        if (!prepareQueueResult.IsSuccess)
        {
            ServerLog.Error("Failed to map virtual queue. This station will be unregisted in the server");
            // The unregister result is not checked; the preparation errors are returned either
            // way.
            await agentHttpClient.UnregisterUserStation(serverAddress, mappedQueueResult.Value.Token, cToken);
            return Result.Fail(prepareQueueResult.Errors);
        }
            
        // The mapping is stored only after the local queue is ready, so a failed preparation
        // leaves no repository entry.
        await mappedQueuesRepository.AddOrUpdate(mappedQueueResult.Value, cToken);
        ServerLog.Debug("Virtual queue has been mapped successfully");
        // Runs last, once the mapping is persisted, using the token the server just issued.
        remoteServerManager.ConnectLocalPopUpToRemotePublicServer(serverAddress, mappedQueueResult.Value.Token, cToken);
        return Result.Ok();
    }

    /// <summary>
	/// 1. Query the server to get the required driver for this virtual queue
	/// </summary>
	internal async Task<Result<string>> ValidatePrintQueueDriver(AddMappedQueueInput input, string serverAddress, Guid virtualQueueId, CancellationToken cToken)
    {
        var requiredDriver = await agentHttpClient.GetVirtualQueueDriver(serverAddress, input.VirtualQueueToken, cToken);
        if (!requiredDriver.IsFailed)
        {
            ServerLog.Debug("The virtual queue requires the following print driver: {0}", requiredDriver.Value);

            // On Windows, ServiceDefaults.MicrosoftIppDriver replaces the Driverless marker before
            // the existence check, so the returned value names the substitute driver.
            if (runtimeHelper.IsOSPlatform(OSPlatform.Windows) && requiredDriver.Value == ServiceDefaults.Driverless)
            {
                requiredDriver = (Result<string>)ServiceDefaults.MicrosoftIppDriver;
            }

            if (!driverValidator.Exists(requiredDriver.Value))
            {
                // The missing driver's name is carried in the ErrorMessage metadata, next to the
                // DriverIsMissing code.
                return Result.Fail(new Error("").WithMetadata("ErrorCode", ErrorCodes.DriverIsMissing).WithMetadata("ErrorMessage", requiredDriver.Value));
            }
        }
        else
        {
            // A failed lookup is only logged here. The failed result is returned as is, so
            // MapVirtualQueue stops before registering the station.
            ServerLog.Error("Failed to obtain the required driver for the virtual queue: {0}", requiredDriver.GetError().ToString());

        }

        return requiredDriver;
    }

	/// <summary>
	/// virtualQueueId is not sent to the server; only the virtual queue token identifies the
	/// target, and StationIpAddress goes out empty.
	/// </summary>
	internal async Task<Result<MappedQueueEntity>> GetMappedQueueAndToken(AddMappedQueueInput input, string serverAddress, Guid virtualQueueId, CancellationToken cToken)
    {
        //request station registration
        var addVirtualQueueInput = new RegisterUserStationInput
        {
            HostName = Environment.MachineName,
            StationIpAddress = string.Empty,
            StrongName = Guid.Parse(strongName)
        };

        var tokenResult = await agentHttpClient.RegisterUserStation(serverAddress, input.VirtualQueueToken, addVirtualQueueInput, cToken);
        if (tokenResult.IsFailed)
        {
            ServerLog.Error("Failed to register station: {0}", tokenResult.GetError().ToString());
            return Result.Fail(tokenResult.Errors);
        }

        //extract the strongname for this station from the token
        var jwtToken = new JwtSecurityToken(tokenResult.Value);
        // The token string is only decoded to read its claims. First throws if no claim has the
        // type "Name".
        var strongNameClaim = jwtToken.Claims.First(c => c.Type == "Name");
        ServerLog.Debug("This station has been registered in the server with success");

        // For a new queue, the server-assigned name is normalized into a print queue name; for an
        // existing queue, the user's queue name is kept. QueueCreatedByAgent records which case
        // applied and later decides whether UnmapVirtualQueue deletes the printer.
        return new MappedQueueEntity
        {
            Name = strongNameClaim.Value,
            Token = tokenResult.Value,
            VirtualQueueId = virtualQueueId,
            PrintQueue = input.UseExistentQueue ? input.QueueName : NormalizePrintQueueName(strongNameClaim.Value),
            ServerAddress = serverAddress,
            QueueCreatedByAgent = !input.UseExistentQueue
        };
    }

    /// <summary>
    /// An existing queue is only checked against the driver and is not modified. Otherwise a queue
    /// with the mapped name is created or updated with that driver. cToken is used only on the
    /// creation path.
    /// </summary>
    internal Result PrepareLocalPrintQueue(AddMappedQueueInput input, MappedQueueEntity mappedQueue, string driverName, CancellationToken cToken)
    {
        if (input.UseExistentQueue)
        {
            ServerLog.Debug("The virtual queue will be linked with the local print queue \"{0}\"", mappedQueue.PrintQueue);
            var printerValidationResult = printQueueValidator.ValidatePrinterDriver(mappedQueue.PrintQueue, driverName);
            if (!printerValidationResult.IsSuccess)
            {
                return printerValidationResult;
            }
        }
        else
        {
            ServerLog.Debug("The virtual queue will be linked with a new local print queue named \"{0}\"", mappedQueue.PrintQueue);
            var printerResult = printQueueCreator.CreateOrUpdateMappedQueue(mappedQueue.PrintQueue, driverName, cToken);
            if (!printerResult.IsSuccess)
            {
                return Result.Fail(printerResult.Errors);
            }
        }

        return Result.Ok();
    }

    internal async Task<Result> ValidateQueueUsage(AddMappedQueueInput input, Guid virtualQueueId, CancellationToken cToken)
    {
        // A virtual queue can be mapped only once on this station.
        var alreadyMappedVQ = await mappedQueuesRepository.GetByVirtualQueueId(virtualQueueId, cToken);
        if (alreadyMappedVQ != null)
        {
            ServerLog.Debug("The virtual queue is already mapped");
            return Result.Fail(new Error("").WithMetadata("ErrorCode", ErrorCodes.VirtualQueueAlreadyMapped));
        }

        // An existing queue must not already back another mapping. New queues skip this check,
        // because their name comes from the server later.
        if (input.UseExistentQueue &&  await mappedQueuesRepository.GetByPrintQueue(input.QueueName, cToken) != null)
        {
            ServerLog.Debug("The print queue {0} is already in use by another virtual queue", input.QueueName);
            return Result.Fail(new Error("").WithMetadata("ErrorCode", ErrorCodes.PrintQueueAlreadyInUseByOtherMappedQueue));
        }
        return Result.Ok();
    }

    internal string NormalizePrintQueueName(string queueName)
    {
        // Each character outside ASCII letters, digits and underscore becomes one underscore, so
        // the length is kept; for example, "3f2a-9c" becomes "3f2a_9c".
        var normalized = Regex.Replace(queueName, @"[^0-9a-zA-Z_]", "_");

        return normalized;
    }

    public async Task<Result> UnmapVirtualQueue(Guid virtualQueueId, CancellationToken cToken)
    {
        ServerLog.Debug("Unmapping virtual queue with ID {0}", virtualQueueId);
        var mappedQueue = await mappedQueuesRepository.GetByVirtualQueueId(virtualQueueId, cToken);
        if (mappedQueue == null)
        {
            return Result.Fail(new Error("").WithMetadata("ErrorCode", ErrorCodes.VirtualQueueNotFound));
        }
            
        try
        {
            // The entry is removed before the printer is deleted. If the deletion throws, the
            // entry is already gone and FailedToUnmapQueue is returned without unregistering on
            // the server.
            await mappedQueuesRepository.Remove(mappedQueue.Name, cToken);
            if (mappedQueue.QueueCreatedByAgent)
            {
                printQueueDeleter.DeletePrinter(mappedQueue.PrintQueue);
            }
        }
        catch (Exception ex)
        {
            ServerLog.Error(ex, "Error unmapping virtual queue");
            return Result.Fail(new Error("").WithMetadata("ErrorCode", ErrorCodes.FailedToUnmapQueue));
        }


        // Server unregistration comes last, after the local cleanup. If it fails, the local side
        // is already unmapped when the error is returned.
        var unregisterResult = await agentHttpClient.UnregisterUserStation(mappedQueue.ServerAddress, mappedQueue.Token, cToken);
        if (unregisterResult.IsFailed)
        {
            ServerLog.Error("Failed to unmap virtual queue on the server: {0}", unregisterResult.GetError().ToString());
            return Result.Fail(new Error("").WithMetadata("ErrorCode", ErrorCodes.FailedToUnregisterUserStationOnPrintServer));
        }
            
        return Result.Ok();
    }
}
