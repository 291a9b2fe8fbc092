/*
 * Gives each async flow its own optional logger, falling back to the global Serilog logger when
 * none is set.
 */
using Serilog;
using Serilog.Core;

namespace CalleNix.Domain.Commons.Contexts
{
    public static class JobContext
    {
        public static AsyncLocal<Logger> InternalLogger { get; set; } = new AsyncLocal<Logger>();

        public static ILogger Logger
        {
            get { return InternalLogger.Value ?? Log.Logger; }
        }
    }
}
