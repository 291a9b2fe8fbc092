/*
 * Pairs an error code with its description; both must be given when the object is created and
 * cannot change afterwards.
 */
using CalleNix.Domain.Commons.Exceptions;

namespace CalleNix.Domain.Models;

#nullable disable

public class ApiErrorResult
{
    public required ErrorCodes Result {get;init;}
    public required string ErrorDescription {get;init;}
}
