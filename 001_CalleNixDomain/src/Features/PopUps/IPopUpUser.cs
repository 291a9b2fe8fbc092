using Microsoft.AspNetCore.SignalR;
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.PopUps;

/// <summary>
/// A pop-up user with the methods to call it.
/// </summary>
public interface IPopUpUser
{
    /// <summary>
    /// Current client handler.
    /// </summary>
    public ISingleClientProxy Client { get; }

    /// <summary>
    /// Connected connection id.
    /// </summary>
    public string ConnectionId { get; }

    /// <summary>
    /// Username logged into the workstation.
    /// </summary>
    public string UserName { get; }

    /// <summary>
    /// Domain detected in logon.
    /// </summary>
    public string DomainName { get; }

    /// <summary>
    /// Workstation name where popups will be usable.
    /// </summary>
    public string MachineName { get; }

    /// <summary>
    /// Client IPV4 address.
    /// </summary>
    public string Address { get; }

    /// <summary>
    /// For the agent service restart.
    /// </summary>
    void KillPopUps();

    /// <summary>
    /// Calls to open a pop up in the workstation with the informed popup type.
    /// The steps show different types of operations for the print job (authentication, chargeback, alert, error).
    /// </summary>
    /// <param name="input">Configured request object of the desired type.</param>
    /// <param name="popUpExpiration">When user does not respond, the popup will be automatically filled with the default response and closed within this timeframe.</param>
    /// /// <param name="sensitiveData">When true, we should not send contet data to the popup service (case of password data).</param>
    Task<PopUpResult> CallPopUp<T>(T input, TimeSpan popUpExpiration, bool sensitiveData, CancellationToken cToken);
}
