/*
 * Exception type with only the standard Exception constructors and no members of its own. It is
 * marked serializable and excluded from code coverage.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace CalleNix.Domain.Commons.Exceptions
{
    [ExcludeFromCodeCoverage]
    [Serializable]
    public class WinSpoolMonitorException : Exception
    {
        public WinSpoolMonitorException() : base()
        {
        }

        public WinSpoolMonitorException(string message) : base(message)
        {
        }

        public WinSpoolMonitorException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected WinSpoolMonitorException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
