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
    public class OfflinePrinterException : Exception
    {
        public OfflinePrinterException() : base()
        {
        }

        public OfflinePrinterException(string message) : base(message)
        {
        }

        public OfflinePrinterException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Lets the runtime rebuild the exception from serialized data.
        /// </summary>
        protected OfflinePrinterException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
