/*
 * Declares an async alert that returns a nullable PopUpResult, a block alert, and a synchronous
 * check of whether an alert is needed.
 */
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.PopUps;

public interface IAlertPopUp
{
    Task<PopUpResult?> Show(PrintJob job, bool includeConversion, bool forceMono, bool forceDuplex, CancellationToken cToken);

    Task ShowBlockAlert(PrintJob job, CancellationToken cToken);

    bool ValidateNeed(PrintJob job);
}
