/*
 * Adds no state to Exception, so only its type tells it apart in catch blocks. Each constructor
 * passes its message, inner exception or serialization data straight to the base class.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace CalleNix.Domain.Commons.Exceptions
{
    [Serializable]
    [ExcludeFromCodeCoverage(Justification = "This class only has constructors")]
    public class BillingException : Exception
    {
        public BillingException() { }
        public BillingException(string message) : base(message) { }
        public BillingException(string message, Exception innerException) : base(message, innerException) { }
        protected BillingException(
          SerializationInfo info,
          StreamingContext context) : base(info, context) { }
    }
}
