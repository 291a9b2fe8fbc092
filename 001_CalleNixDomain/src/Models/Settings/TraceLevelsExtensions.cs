using Serilog;
using Serilog.Configuration;
using Serilog.Events;

namespace CalleNix.Domain.Models.Settings;

/// <summary>
/// Lets a logger configuration take the agent's trace level. SERVICE keeps the service loggers at
/// the ERROR level; it differs from ERROR only in that job logs are not written.
/// </summary>
public static class TraceLevelsExtensions
{
    public static LoggerConfiguration Is(this LoggerMinimumLevelConfiguration minimumLevel, ToolSettings.TraceLevels level) =>
        minimumLevel.Is(level switch
        {
            ToolSettings.TraceLevels.VERBOSE => LogEventLevel.Verbose,
            ToolSettings.TraceLevels.DEBUG => LogEventLevel.Debug,
            ToolSettings.TraceLevels.INFORMATION => LogEventLevel.Information,
            ToolSettings.TraceLevels.WARNING => LogEventLevel.Warning,
            ToolSettings.TraceLevels.FATAL => LogEventLevel.Fatal,
            _ => LogEventLevel.Error
        });
}
