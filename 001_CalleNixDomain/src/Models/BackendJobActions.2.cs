/*
 * Actions a backend can take on a job, including three redirect kinds; Continue is the zero
 * default.
 */
namespace CalleNix.Domain.Models;

public enum BackendJobActions
{
    Continue,
    Cancel,
    Release,
    DoNothing,
    RedirectToWindows,
    Redirect,
    RedirectRelaySource,
}
