using System.Diagnostics.CodeAnalysis;
using Serilog.Core;
using Serilog.Events;

namespace CalleNix.Domain.Features.Loggers
{
    /// <summary>
    /// Serilog sink reserved for error events; it currently produces no output.
    /// </summary>

    [ExcludeFromCodeCoverage]
    public class WindowsEventSink : ILogEventSink
    {
        /// <summary>
        /// Every event is dropped, so this sink adds no output.
        /// </summary>
        public void Emit(LogEvent logEvent)
        {
        }
    }
}
