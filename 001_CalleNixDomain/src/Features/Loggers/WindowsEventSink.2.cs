/*
 * Forwards only Error and Fatal events, rendered as plain text, to LogHelper.WriteErrorEvent, and
 * does nothing on platforms other than Windows.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using Serilog.Core;
using Serilog.Events;

namespace CalleNix.Domain.Features.Loggers;

[ExcludeFromCodeCoverage]
public class WindowsEventSink : ILogEventSink
{
    public void Emit(LogEvent logEvent)
    {
        if (logEvent.Level != LogEventLevel.Error && logEvent.Level != LogEventLevel.Fatal ||
            !RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            return;

        LogHelper.WriteErrorEvent(logEvent.RenderMessage());
    }
}
