/*
 * Creates or updates a mapped print queue with the given driver and returns a Result.
 */
namespace CalleNix.Domain.Commons;

using FluentResults;
using System.Threading;

public interface IPrintQueueCreator
{
    Result CreateOrUpdateMappedQueue(string printerName, string driverName, CancellationToken cToken);
}
