/*
 * Non-Windows implementation of IUiCallerStarter; it does nothing and completes at once.
 */
using CalleNix.Domain.Commons.Exceptions;

namespace CalleNix.Infra.ExternalServices.UiCaller;

public class UnixUiCallerStarter : IUiCallerStarter
{
    public Task StartUiCallerOnAllUsers(CancellationToken cToken)
    {
        return Task.CompletedTask;
    }
}
