/*
 * Declares a cancellable operation that starts the UI caller for all users.
 */
namespace CalleNix.Infra.ExternalServices.UiCaller;

public interface IUiCallerStarter
{
    Task StartUiCallerOnAllUsers(CancellationToken cToken);
}
