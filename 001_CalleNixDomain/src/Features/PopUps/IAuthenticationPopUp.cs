using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.PopUps;

/// <summary>
/// User authentication pop up.
/// </summary>
public interface IAuthenticationPopUp
{
    /// <summary>
    /// Shows authentication pop up.
    /// </summary>
    /// <param name="job">Exchange information.</param>
    /// <param name="error">Eventual error to be presented.</param>
    /// <param name="cToken">Cancellation token</param>
    Task<HostUserAuthentication> Show(PrintJob job, string error,
        CancellationToken cToken);
}
