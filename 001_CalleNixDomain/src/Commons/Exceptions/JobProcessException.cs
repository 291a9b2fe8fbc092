/*
 * Plain Exception subclass that ObjectCopier.CopyProperties throws when the source or destination
 * is null. Its constructors forward message, inner exception and serialization data directly to
 * Exception.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace CalleNix.Domain.Commons.Exceptions
{
    [Serializable]
    [ExcludeFromCodeCoverage(Justification = "This class only has constructors")]
    public class JobProcessException : Exception
    {
        public JobProcessException() { }
        public JobProcessException(string message) : base(message) { }
        public JobProcessException(string message, Exception innerException) : base(message, innerException) { }
        protected JobProcessException(
          SerializationInfo info,
          StreamingContext context) : base(info, context) { }
    }
}
