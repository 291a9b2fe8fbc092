/*
 * Declares an async, cancellable start of the UI caller for all users.
 */
namespace CalleNix.Infra.ExternalServices.UiCaller;

public interface IUiCallerStarter
{
    Task StartUiCallerOnAllUsers(CancellationToken cToken);
}
