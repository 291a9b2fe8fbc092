/*
 * Logger returns the logger set in InternalLogger for the current async flow, or the global
 * Log.Logger when none is set.
 */
using Serilog;
using Serilog.Core;
using System.Threading;

namespace CalleNix.Domain.Commons.Contexts;

public static class JobContext
{
    public static ILogger Logger
    {
        get
        {
            var logger = JobContext.InternalLogger.Value;
            return logger ?? Log.Logger;
        }
    }
    public static AsyncLocal<Logger> InternalLogger { get; set; } = new AsyncLocal<Logger>();
}
