/*
 * Exception type with nothing beyond its constructors, so a catch block can single it out by type
 * alone. The four constructors mirror Exception's, including the protected one that [Serializable]
 * deserialization uses.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace CalleNix.Domain.Commons.Exceptions
{
    [Serializable]
    [ExcludeFromCodeCoverage(Justification = "This class only has constructors")]
    public class AuthenticationException : Exception
    {
        public AuthenticationException() { }
        public AuthenticationException(string message) : base(message) { }
        public AuthenticationException(string message, Exception innerException) : base(message, innerException) { }
        protected AuthenticationException(
          SerializationInfo info,
          StreamingContext context) : base(info, context) { }
    }
}
