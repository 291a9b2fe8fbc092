using System.Diagnostics.CodeAnalysis;
using CalleNix.Domain.Commons;
using CalleNix.Domain.Commons.Native;
using CalleNix.Domain.Defaults;
using Serilog;

namespace CalleNix.Infra.Native.IppTools;

/// <summary>
/// Registers the torrelio notifier in CUPS through the product's IPP tool. Errors, including a
/// missing tool, reach the caller, which retries on its next pass.
/// </summary>
[ExcludeFromCodeCoverage(Justification = "Não é possível testar métodos nativos")]
public class IppToolsNative(IUnixProcessCaller unixProcessCaller) : IIppToolsNative
{
    private const string RegisterNotifierCommand = "register-notifier";

    private readonly IUnixProcessCaller unixProcessCaller = unixProcessCaller;

    public void RegisterTorrelioNotifier()
    {
        string output = unixProcessCaller.CallProcess(ServiceDefaults.TorrelioIppTools, RegisterNotifierCommand);
        Log.Debug("Torrelio notifier registered: {0}", output.Trim());
    }
}
