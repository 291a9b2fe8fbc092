/*
 * Prints an uploaded file to a virtual queue using the given input and the caller's remote IP
 * address, and reports the outcome as a Result.
 */
namespace CalleNix.Domain.Commons.Services;

using FluentResults;
using Microsoft.AspNetCore.Http;
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Models.VirtualQueues;
using System.Threading;
using System.Threading.Tasks;

public interface IVirtualQueuesJobService
{
    Task<Result> Print(VirtualQueuesPrintInput input, IFormFile formFile, string remoteIpAddress, CancellationToken cToken);
}
