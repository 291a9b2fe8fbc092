/*
 * Declares an asynchronous popup display driven by a LiteCommunicationRequest that returns an
 * untyped object result.
 */
using CalleNix.Domain.Legacy.Models;
using System.Threading;
using System.Threading.Tasks;

namespace CalleNix.Domain.Legacy.PopUps.ClientSide;

public interface ILegacyClientPopUp
{
    Task<object> Show(LiteCommunicationRequest liteCommunicationRequest, CancellationToken cancellationToken);
}
