/*
 * Declares an upload file check with no return value and an async queue existence check that
 * returns a Result.
 */
using FluentResults;
using Microsoft.AspNetCore.Http;
namespace CalleNix.Domain.Commons.Validators;

public interface IVirtualQueuesValidator
{
    void ValidatePrintFile(IFormFile file);
    Task<Result> ValidateVirtualQueueExistence(string virtualQueueName, CancellationToken cToken);
}
