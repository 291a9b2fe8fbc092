/*
 * Declares a factory that produces an IPopUpUser for a print job through legacy popups.
 */
using CalleNix.Domain.Features.PopUps;
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Legacy.PopUps.ServerSide;

public interface IPopUpLegacyFactory
{
    IPopUpUser CreateLegacyPopUps(PrintJob job);
}
