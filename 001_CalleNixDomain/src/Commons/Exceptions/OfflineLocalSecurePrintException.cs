/*
 * Exception type that carries only what Exception carries, so callers tell it apart by type alone.
 * It has four constructors: default, message, message with inner exception, and protected
 * serialization.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace CalleNix.Domain.Commons.Exceptions
{
    [Serializable]
    [ExcludeFromCodeCoverage(Justification = "This class only has constructors")]
    public class OfflineLocalSecurePrintException : Exception
    {
        public OfflineLocalSecurePrintException() { }
        public OfflineLocalSecurePrintException(string message) : base(message) { }
        public OfflineLocalSecurePrintException(string message, Exception innerException) : base(message, innerException) { }
        protected OfflineLocalSecurePrintException(
          SerializationInfo info,
          StreamingContext context) : base(info, context) { }
    }
}
