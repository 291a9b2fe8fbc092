/*
 * Declares a factory that returns an ILegacyClientPopUp for a given LiteCommunicationRequest.
 */
using CalleNix.Domain.Legacy.Models;

namespace CalleNix.Domain.Legacy.PopUps.ClientSide;
public interface ILegacyClientPopUpFactory
{
    ILegacyClientPopUp Create(LiteCommunicationRequest liteCommunicationRequest);    
}
