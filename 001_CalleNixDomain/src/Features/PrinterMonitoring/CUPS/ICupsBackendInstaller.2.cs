using System;
using System.Threading;
using System.Threading.Tasks;

namespace CalleNix.Domain.Features.PrinterMonitoring.CUPS;

/// <summary>
/// Installs the CUPS backend. Implementations own resources released through Dispose.
/// </summary>
public interface ICupsBackendInstaller : IDisposable
{
    /// <summary>
    /// Install nddprint CUPS backend (if not installed yet)
    /// </summary>
    Task Install(CancellationToken cToken);
}
