/*
 * Print job outcomes; JobContextManager clears session memory for every value except Success.
 */
namespace CalleNix.Domain.Commons.Contexts;

public enum JobResult
{
    Success,
    Blocked,
    Error,
    UserCanceled
}
