/*
 * Holds a second static Serilog logger next to the global Log, with pass-through methods for the
 * Debug, Information and Error levels. It starts as Logger.None, so anything logged before a
 * logger is assigned is discarded. CloseAndFlush puts Logger.None back and disposes the previous
 * logger, which flushes its sinks. LogHelper calls it before rebuilding or rolling the log files.
 */
using Serilog;
using Serilog.Core;
using Serilog.Events;

namespace CalleNix.Domain.Features.Loggers;

// Log for hosting and server logic
public static class ServerLog
{
  /// <summary>
  /// The setter replaces the logger without disposing the old one, so CloseAndFlush should run
  /// before a new logger is assigned.
  /// </summary>
  private static ILogger internalLogger = Serilog.Core.Logger.None;
  public static ILogger Logger
  {
    get => internalLogger;
    set => internalLogger = value;
  }

  public static bool IsEnabled(LogEventLevel level) => internalLogger.IsEnabled(level);

  public static void CloseAndFlush()
  {
    // Interlocked.Exchange makes the swap atomic, so two concurrent callers cannot both get and
    // dispose the same logger; a logger is disposed only if it implements IDisposable.
    if (Interlocked.Exchange(ref internalLogger, Serilog.Core.Logger.None) is IDisposable disposable)
      disposable.Dispose();
  }

  public static void Debug(Exception? ex, string messageTemplate, params object?[]? propertyValues)
  {
    internalLogger.Debug(ex, messageTemplate, propertyValues);
  }

  public static void Debug(Exception? ex, string messageTemplate)
  {
    internalLogger.Debug(ex, messageTemplate);
  }

  public static void Debug(string messageTemplate, params object?[]? propertyValues)
  {
    internalLogger.Debug(messageTemplate, propertyValues);
  }

  public static void Debug(string messageTemplate)
  {
    internalLogger.Debug(messageTemplate);
  }

  public static void Error(Exception? ex, string messageTemplate, params object?[]? propertyValues)
  {
    internalLogger.Error(ex, messageTemplate, propertyValues);
  }

  public static void Error(Exception? ex, string messageTemplate)
  {
    internalLogger.Error(ex, messageTemplate);
  }

  public static void Error(string messageTemplate, params object?[]? propertyValues)
  {
    internalLogger.Error(messageTemplate, propertyValues);
  }

  public static void Error(string messageTemplate)
  {
    internalLogger.Error(messageTemplate);
  }

  public static void Information(Exception? ex, string messageTemplate, params object?[]? propertyValues)
  {
    internalLogger.Information(ex, messageTemplate, propertyValues);
  }

  public static void Information(Exception? ex, string messageTemplate)
  {
    internalLogger.Information(ex, messageTemplate);
  }

  public static void Information(string messageTemplate, params object?[]? propertyValues)
  {
    internalLogger.Information(messageTemplate, propertyValues);
  }

  public static void Information(string messageTemplate)
  {
    internalLogger.Information(messageTemplate);
  }
}
