/*
 * Keeps recent Error and Fatal log events as timestamped rendered strings. The list is static, so
 * every sink instance shares the same history. Emit appends under a lock, and GetErrors returns a
 * snapshot taken under that same lock.
 */
using Serilog.Core;
using Serilog.Events;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace CalleNix.Domain.Features.Loggers
{
    /// <summary>
    /// Sink dedicado para armazenar logs de erro em memória
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class ErrorLogsSink : ILogEventSink, IErrorLogsSink
    {
        private readonly static List<string> messages = [];

        public void Emit(LogEvent logEvent)
        {
            if (logEvent.Level == LogEventLevel.Error || logEvent.Level == LogEventLevel.Fatal)
            {
                lock (messages)
                {
                    messages.Add($"{DateTime.Now}: {logEvent.RenderMessage()}");

                    // Caps the buffer at 200 entries, so the 201st insert drops the oldest one.
                    if (messages.Count > 200)
                    {
                        messages.RemoveAt(0);
                    }
                }
            }
        }

        public List<string> GetErrors()
        {
            lock (messages)
            {
                // Returns a copy so callers can enumerate it while Emit keeps adding.
                List<string> copy = [.. messages];

                return copy;
            }
        }
    }
}
