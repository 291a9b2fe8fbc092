/*
 * Keeps an in-memory buffer of the 200 most recent Error and Fatal messages, each prefixed with
 * the local time, and GetErrors returns a copy of it. The list is static, so every instance of
 * this sink shares it.
 */
using System.Diagnostics.CodeAnalysis;
using Serilog.Core;
using Serilog.Events;

namespace CalleNix.Domain.Features.Loggers;

[ExcludeFromCodeCoverage]
public class ErrorLogsSink() : ILogEventSink, IErrorLogsSink
{
  private static readonly List<string> messages = new List<string>();

  public void Emit(LogEvent logEvent)
  {
    if (logEvent.Level != LogEventLevel.Error && logEvent.Level != LogEventLevel.Fatal)    
      return;
    
    lock (messages)
    {
      messages.Add($"{DateTime.Now}: {logEvent.RenderMessage()}");
      if (messages.Count > 200)
        messages.RemoveAt(0);
    }
  }

  public List<string> GetErrors()
  {
    lock (messages)
    {
      return messages.ToList();
    }
  }
}
