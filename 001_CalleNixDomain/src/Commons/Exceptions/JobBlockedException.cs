/*
 * Exception subclass with no fields or overrides, so catching it by type is its only use. The
 * constructors match Exception's four forms, including serialization, and pass everything through.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace CalleNix.Domain.Commons.Exceptions
{
    [Serializable]
    [ExcludeFromCodeCoverage(Justification = "This class only has constructors")]
    public class JobBlockedException : Exception
    {
        public JobBlockedException() { }
        public JobBlockedException(string message) : base(message) { }
        public JobBlockedException(string message, Exception innerException) : base(message, innerException) { }
        protected JobBlockedException(
          SerializationInfo info,
          StreamingContext context) : base(info, context) { }
    }
}
