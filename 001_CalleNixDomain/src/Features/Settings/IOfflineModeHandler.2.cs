/*
 * Declares an asynchronous handler that receives a print job, the exception raised, and flags for
 * interactive authentication and local secure print.
 */
using System;
using System.Threading.Tasks;
using System.Threading;
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.Settings;

public interface IOfflineModeHandler
{
    public Task Handle(PrintJob job, Exception ex, bool interactiveAuth, bool localSecurePrint, CancellationToken cToken);
}
