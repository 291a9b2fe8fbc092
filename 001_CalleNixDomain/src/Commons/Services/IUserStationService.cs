/*
 * Registers a user station against a virtual queue's claims and returns a string on success. It
 * also gets or updates a station by strong name, host name and IP address, unregisters a station
 * from a queue, and lists the stations of a queue.
 */
using FluentResults;
using CalleNix.Domain.Models.Entities.PublicServer;
using CalleNix.Domain.Models.VirtualQueues;
using System.Threading;

namespace CalleNix.Domain.Commons.Services;

public interface IUserStationService
{
    Task<Result<string>> RegisterStation(Guid strongName, string hostName, string ipAddress, VirtualQueueClaims claims, CancellationToken cToken);
    Task<UserStationEntity> GetOrUpdate(Guid strongName, string hostName, string ipAddress, CancellationToken cToken);
    Task<Result> UnregisterStation(Guid userStationId, Guid virtualQueueId, CancellationToken cToken);
    Task<Result<List<UserStationQuery>>> GetAll(Guid virtualQueueId, CancellationToken cToken);
}
